/*
 * Builds a "Change Type" submenu for standalone params by running a Harmony prefix each time
 * Grasshopper assembles an active object's context menu. The list of candidate param types is
 * gathered from the component server once, on the first menu opening, and cached in static fields
 * that every later menu reads. Each menu item stores its target param and type id in its Tag, so
 * one click handler can pass both to ChangeParamTypeCommand.Execute. Long submenus use a drop-down
 * subclass that turns mouse-wheel input into clicks on the menu's own scroll buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using HarmonyLib;

namespace Bedrock.Commands
{
    /// <summary>
    /// Adds a "Change Type" submenu to every floating param's right-click context menu.
    /// Hovering "Change Type" opens a nested submenu with every other param type currently
    /// registered with Grasshopper, sorted alphabetically and grouped by origin:
    /// standard Grasshopper params first, then plugin-added params grouped under a
    /// header named after the owning library. The currently-selected type is shown greyed out.
    ///
    /// The items are added by a Harmony prefix on GH_ActiveObject.Menu_AppendRuntimeMessages.
    /// </summary>
    [HarmonyPatch(typeof(GH_ActiveObject))]
    internal static class ChangeParamTypePatch
    {
        /// <summary>
        /// Proxies whose instances are defined in Grasshopper's own assembly under
        /// Grasshopper.Kernel.Parameters, sorted by name with OrdinalIgnoreCase; filled by
        /// BuildParamListIfNeeded and shared by every menu.
        /// </summary>
        private static readonly List<IGH_ObjectProxy> _standardParams = new();
        /// <summary>
        /// One entry per named library, ordered by library name, each holding that library's param
        /// proxies sorted by name.
        /// </summary>
        private static readonly List<(string Library, List<IGH_ObjectProxy> Items)> _pluginGroups = new();
        /// <summary>
        /// Set before any building starts, so the lists are built at most once per process; if the
        /// first attempt finds no component server or throws partway, they are not rebuilt.
        /// </summary>
        private static bool _listBuilt;

        /// <summary>
        /// ToolStripDropDownMenu that scrolls on mouse wheel by clicking its built-in
        /// up or down ToolStripScrollButton.
        /// </summary>
        private sealed class ScrollableMenu : ToolStripDropDownMenu
        {
            private const int WM_MOUSEWHEEL = 0x020A;

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_MOUSEWHEEL)
                {
                    // The signed wheel delta is the high word of WParam, and the short cast keeps
                    // its sign: one notch up gives 120 and one notch down gives -120.
                    int delta = (short)((m.WParam.ToInt64() >> 16) & 0xFFFF);
                    bool scrollUp = delta > 0;
                    // A non-positive system scroll-lines setting falls back to three steps per
                    // notch.
                    int lines = SystemInformation.MouseWheelScrollLines > 0
                        ? SystemInformation.MouseWheelScrollLines : 3;
                    // Integer division runs before the multiply, so one 120-unit notch with a 120
                    // delta and 3 lines gives 3 clicks, while a 40-unit touchpad delta gives 0,
                    // which Math.Max raises to 1.
                    int clicks = Math.Max(1, Math.Abs(delta) / SystemInformation.MouseWheelScrollDelta * lines);
                    for (int i = 0; i < clicks; i++)
                    {
                        ToolStripItem btn = FindScrollButton(scrollUp);
                        // Stops once no matching button exists or it has been hidden at the end of
                        // the scroll range, so extra clicks are not performed.
                        if (btn is null || !btn.Available) break;
                        btn.PerformClick();
                    }
                    // Returning without calling base means the wheel message gets no default
                    // handling.
                    return;
                }
                base.WndProc(ref m);
            }

            private ToolStripItem FindScrollButton(bool scrollUp)
            {
                ToolStripItem up = null;
                ToolStripItem down = null;
                // The scroll buttons are among the displayed items, not in Items.
                foreach (ToolStripItem item in DisplayedItems)
                {
                    // Scroll buttons are recognised by their runtime type name rather than by a
                    // type reference.
                    if (item.GetType().Name != "ToolStripScrollButton") continue;
                    // The button nearest the top is taken as "up" and the one reaching lowest as
                    // "down"; if only one is displayed, both variables point to it.
                    if (up is null || item.Bounds.Top < up.Bounds.Top) up = item;
                    if (down is null || item.Bounds.Bottom > down.Bounds.Bottom) down = item;
                }
                return scrollUp ? up : down;
            }
        }

        /// <summary>
        /// As a void prefix, this adds the items and then lets the original method append the
        /// runtime messages as usual.
        /// </summary>
        [HarmonyPatch("Menu_AppendRuntimeMessages")]
        [HarmonyPrefix]
        private static void Prefix(GH_DocumentObject __instance, ToolStripDropDown menu)
        {
            if (__instance is not IGH_Param oldParam) return;
            // Only floating params qualify; inputs and outputs owned by components are skipped.
            if (oldParam.Kind != GH_ParamKind.floating) return;

            try
            {
                BuildParamListIfNeeded();
                Guid currentGuid = oldParam.ComponentGuid;

                GH_DocumentObject.Menu_AppendSeparator(menu);
                ToolStripMenuItem changeItem = new ToolStripMenuItem("Change Type");
                var changeSub = new ScrollableMenu();
                changeItem.DropDown = changeSub;

                if (_standardParams.Count > 0)
                {
                    ToolStripMenuItem grasshopperItem = new ToolStripMenuItem("Grasshopper");
                    var grasshopperSub = new ScrollableMenu();
                    grasshopperItem.DropDown = grasshopperSub;

                    foreach (IGH_ObjectProxy proxy in _standardParams)
                    {
                        // The current type is added disabled and checked, so it shows but cannot
                        // be picked.
                        bool isCurrent = proxy.Guid == currentGuid;
                        var item = GH_DocumentObject.Menu_AppendItem(
                            grasshopperSub, proxy.Desc.Name, OnTypeSelected,
                            proxy.Icon, !isCurrent, isCurrent);
                        // OnTypeSelected reads this pair back from the Tag to know which param to
                        // replace and with what.
                        item.Tag = new ParamSwapContext(oldParam, proxy.Guid);
                    }

                    changeSub.Items.Add(grasshopperItem);
                }

                if (_pluginGroups.Count > 0)
                {
                    // The separator is added only when a Grasshopper group sits above the plugin
                    // groups.
                    if (_standardParams.Count > 0)
                        GH_DocumentObject.Menu_AppendSeparator(changeSub);

                    foreach ((string libName, List<IGH_ObjectProxy> items) in _pluginGroups)
                    {
                        ToolStripMenuItem groupItem = new ToolStripMenuItem(libName);
                        var groupSub = new ScrollableMenu();
                        groupItem.DropDown = groupSub;

                        foreach (IGH_ObjectProxy proxy in items)
                        {
                            bool isCurrent = proxy.Guid == currentGuid;
                            var item = GH_DocumentObject.Menu_AppendItem(
                                groupSub, proxy.Desc.Name, OnTypeSelected,
                                proxy.Icon, !isCurrent, isCurrent);
                            item.Tag = new ParamSwapContext(oldParam, proxy.Guid);
                        }

                        changeSub.Items.Add(groupItem);
                    }
                }

                // The submenu is attached only after all groups are filled, so a failure while
                // building leaves it out of the menu.
                menu.Items.Add(changeItem);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed so the rest of the context menu still
                // opens.
                BedrockLog.Error("Change param type menu build failed", ex);
            }
        }

        private static void OnTypeSelected(object sender, EventArgs e)
        {
            if (sender is not ToolStripMenuItem item) return;
            if (item.Tag is not ParamSwapContext ctx) return;
            // Execute schedules the swap for the next solution instead of replacing the param
            // during the click.
            ChangeParamTypeCommand.Execute(ctx.Param, ctx.NewTypeGuid);
        }

        /// <summary>
        /// Walks every proxy registered with the ComponentServer, instantiates each
        /// non-obsolete compiled one, and classifies the resulting IGH_Param instances into
        /// two buckets: the core Grasshopper parameter types, and parameters shipped by
        /// named plugin libraries.
        /// </summary>
        private static void BuildParamListIfNeeded()
        {
            if (_listBuilt) return;
            _listBuilt = true;

            var server = Instances.ComponentServer;
            // With no server the lists stay empty for the session, since the flag is already set.
            if (server is null) return;

            Assembly ghAssembly = typeof(GH_Document).Assembly;
            string ghNs = "Grasshopper.Kernel.Parameters";

            // Maps library id to display name; libraries without a name are left out, so their
            // params never appear in any group.
            var libNames = new Dictionary<Guid, string>();
            foreach (var lib in server.Libraries)
            {
                if (lib is null || string.IsNullOrWhiteSpace(lib.Name)) continue;
                libNames[lib.Id] = lib.Name;
            }

            var standards = new List<IGH_ObjectProxy>();
            var pluginBuckets = new Dictionary<Guid, List<IGH_ObjectProxy>>();
            var seen = new HashSet<Guid>();

            foreach (var proxy in server.ObjectProxies)
            {
                if (proxy?.Desc is null || proxy.Obsolete) continue;
                if (string.IsNullOrWhiteSpace(proxy.Desc.Name)) continue;
                // Only the first proxy for a given guid is kept; the guid is marked seen before
                // the kind check.
                if (!seen.Add(proxy.Guid)) continue;
                if (proxy.Kind != GH_ObjectType.CompiledObject) continue;
                object instance;
                // The instance is created only to test its type; proxies whose construction throws
                // are skipped.
                try { instance = proxy.CreateInstance(); }
                catch { continue; }
                if (instance is not IGH_Param) continue;
                Type type = instance.GetType();
                // Types from Grasshopper's assembly outside the Parameters namespace are dropped
                // entirely rather than grouped as plugins.
                if (type.Assembly == ghAssembly)
                {
                    if (type.Namespace == ghNs) standards.Add(proxy);
                    continue;
                }

                Guid libId = proxy.LibraryGuid;
                // Proxies whose library has no named entry are dropped.
                if (!libNames.ContainsKey(libId)) continue;
                if (!pluginBuckets.TryGetValue(libId, out var bucket))
                {
                    bucket = new List<IGH_ObjectProxy>();
                    pluginBuckets[libId] = bucket;
                }
                bucket.Add(proxy);
            }

            // Sort alphabetically within each group
            standards.Sort((a, b) => string.Compare(a.Desc.Name, b.Desc.Name, StringComparison.OrdinalIgnoreCase));
            _standardParams.AddRange(standards);

            // Drop plugin params whose names match a standard param
            var standardNames = new HashSet<string>(_standardParams.Select(p => p.Desc.Name), StringComparer.OrdinalIgnoreCase);
            // Keys are copied with ToList so emptied buckets can be removed inside the loop.
            foreach (var key in pluginBuckets.Keys.ToList())
            {
                // Any plugin param whose display name matches a standard one, ignoring case, is
                // removed, and a bucket left empty is dropped.
                pluginBuckets[key].RemoveAll(p => standardNames.Contains(p.Desc.Name));
                if (pluginBuckets[key].Count == 0) pluginBuckets.Remove(key);
            }

            // Sort plugin groups alphabetically by library name, items alphabetically within each group
            foreach (var kvp in pluginBuckets.OrderBy(kv => libNames[kv.Key]))
            {
                string libName = libNames[kvp.Key];
                kvp.Value.Sort((a, b) => string.Compare(a.Desc.Name, b.Desc.Name, StringComparison.OrdinalIgnoreCase));
                _pluginGroups.Add((libName, kvp.Value));
            }
        }
    }

    // Carries the (param, target-guid) pair through the MenuItem.Tag slot so a single
    // handler can service every item in the submenu.
    internal sealed class ParamSwapContext
    {
        public IGH_Param Param { get; }
        public Guid NewTypeGuid { get; }

        public ParamSwapContext(IGH_Param param, Guid newTypeGuid)
        {
            Param = param;
            NewTypeGuid = newTypeGuid;
        }
    }
}
