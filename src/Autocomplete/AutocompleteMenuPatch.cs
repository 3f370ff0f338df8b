/*
 * Adds an Autocomplete submenu to the context menu of a component's parameters. A Harmony prefix
 * on GH_ActiveObject.Menu_AppendRuntimeMessages runs before that method and asks the database for
 * up to ten partner types for the owning component type and parameter name. It lists them with
 * counts and icons. Output parameters, and floating ones without sources, look downstream; the
 * rest look upstream. Clicking an item schedules a solution whose callback places the chosen
 * component beside the owner, wires it to the parameter and records an undo entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using HarmonyLib;

namespace Bedrock.Autocomplete
{
    [HarmonyPatch(typeof(GH_ActiveObject))]
    internal static class AutocompleteMenuPatch
    {
        /// <summary>
        /// Horizontal gap in canvas units from the owner's pivot; added for downstream picks,
        /// subtracted for upstream ones.
        /// </summary>
        private const float PlaceOffset = 200f;

        /// <summary>
        /// Priority.Low makes this prefix run after higher-priority prefixes on the same method.
        /// </summary>
        [HarmonyPatch("Menu_AppendRuntimeMessages")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Low)]
        private static void Prefix(GH_DocumentObject __instance, ToolStripDropDown menu)
        {
            if (__instance is not IGH_Param param) return;
            if (param.Kind == GH_ParamKind.unknown) return;
            // A standalone parameter is its own top-level object, not a component, so it gets no
            // submenu.
            if (param.Attributes?.GetTopLevel?.DocObject is not IGH_Component ownerComp) return;

            try
            {
                var compGuid = ownerComp.ComponentGuid.ToString();
                List<AutocompleteSuggestion> suggestions;

                bool isOutput;
                // A floating parameter with no incoming wires is treated like an output and gets
                // downstream suggestions.
                if (param.Kind == GH_ParamKind.output ||
                    (param.Kind == GH_ParamKind.floating && param.Sources.Count == 0))
                {
                    suggestions = AutocompleteDatabase.GetDownstreamSuggestions(
                        compGuid, param.Name, limit: 10);
                    isOutput = true;
                }
                else
                {
                    suggestions = AutocompleteDatabase.GetUpstreamSuggestions(
                        compGuid, param.Name, limit: 10);
                    isOutput = false;
                }

                // A null or empty result adds a disabled placeholder item instead of the submenu.
                if (suggestions == null || suggestions.Count == 0)
                {
                    GH_DocumentObject.Menu_AppendSeparator(menu);
                    var empty = new ToolStripMenuItem("Autocomplete (no data yet)");
                    empty.Enabled = false;
                    menu.Items.Add(empty);
                    return;
                }

                GH_DocumentObject.Menu_AppendSeparator(menu);
                var root = new ToolStripMenuItem("Autocomplete");

                foreach (var suggestion in suggestions)
                {
                    // A count of zero drops the parentheses, e.g. "Name (12)" versus "Name".
                    var label = suggestion.Count > 0
                        ? $"{suggestion.Name} ({suggestion.Count})"
                        : suggestion.Name;

                    var item = GH_DocumentObject.Menu_AppendItem(
                        root.DropDown, label, OnSuggestionClicked, true, false);

                    // The click handler receives only the menu item, so the Tag carries everything
                    // placement needs.
                    item.Tag = new SuggestionContext(suggestion, param, ownerComp, isOutput);

                    // A TypeId that is not a valid GUID throws here; the catch below logs it and
                    // no submenu is added.
                    var proxy = Instances.ComponentServer.EmitObjectProxy(
                        new Guid(suggestion.TypeId));
                    if (proxy?.Icon != null)
                        item.Image = proxy.Icon;
                }

                menu.Items.Add(root);
            }
            catch (Exception ex)
            {
                BedrockLog.Error("Autocomplete menu build failed", ex);
            }
        }

        private static void OnSuggestionClicked(object sender, EventArgs e)
        {
            if (sender is not ToolStripMenuItem item) return;
            if (item.Tag is not SuggestionContext ctx) return;

            var doc = ctx.OwnerComponent.OnPingDocument();
            if (doc == null) return;

            // The change is deferred to a callback scheduled 1 ms ahead, which runs in place of
            // editing the document inside the click.
            doc.ScheduleSolution(1, _ => PlaceAndConnect(doc, ctx));
        }

        private static void PlaceAndConnect(GH_Document doc, SuggestionContext ctx)
        {
            var typeGuid = new Guid(ctx.Suggestion.TypeId);
            var newObj = Instances.ComponentServer.EmitObject(typeGuid);
            if (newObj == null) return;

            // Worked example: an owner pivot at (100, 50) puts the new component at (300, 50)
            // downstream or (-100, 50) upstream.
            var sourcePos = ctx.OwnerComponent.Attributes.Pivot;
            float placeX = ctx.IsOutput
                ? sourcePos.X + PlaceOffset
                : sourcePos.X - PlaceOffset;
            float placeY = sourcePos.Y;

            // Attributes must exist before the pivot can be set.
            newObj.CreateAttributes();
            newObj.Attributes.Pivot = new System.Drawing.PointF(placeX, placeY);

            var undo = new Grasshopper.Kernel.Undo.GH_UndoRecord(
                "Autocomplete: place " + ctx.Suggestion.Name);
            // The undo record holds the add action and is committed only after wiring.
            undo.AddAction(new Grasshopper.Kernel.Undo.Actions.GH_AddObjectAction(newObj));

            doc.AddObject(newObj, false, int.MaxValue);

            if (newObj is IGH_Component newComp)
            {
                if (ctx.IsOutput)
                {
                    // Downstream: the clicked output feeds the new component's chosen input.
                    var targetInput = FindCompatibleInput(newComp, ctx.Param);
                    targetInput?.AddSource(ctx.Param);
                }
                else
                {
                    // Upstream: the clicked input takes a wire from the new component's chosen
                    // output.
                    var sourceOutput = FindCompatibleOutput(newComp, ctx.Param);
                    if (sourceOutput != null)
                        ctx.Param.AddSource(sourceOutput);
                }
            }

            doc.UndoUtil.RecordEvent(undo);
        }

        /// <summary>
        /// Returns the first input whose type accepts the source type, else the first input, else
        /// null; so a wire can be made even when types differ.
        /// </summary>
        private static IGH_Param? FindCompatibleInput(IGH_Component comp, IGH_Param source)
        {
            foreach (var input in comp.Params.Input)
            {
                if (input.Type.IsAssignableFrom(source.Type))
                    return input;
            }
            return comp.Params.Input.Count > 0 ? comp.Params.Input[0] : null;
        }

        /// <summary>
        /// Same order as FindCompatibleInput with the direction reversed: an output's type must be
        /// assignable to the target's type.
        /// </summary>
        private static IGH_Param? FindCompatibleOutput(IGH_Component comp, IGH_Param target)
        {
            foreach (var output in comp.Params.Output)
            {
                if (target.Type.IsAssignableFrom(output.Type))
                    return output;
            }
            return comp.Params.Output.Count > 0 ? comp.Params.Output[0] : null;
        }

        /// <summary>
        /// Fixed bundle of suggestion, clicked parameter, owner and direction, stored in a menu
        /// item's Tag.
        /// </summary>
        private sealed class SuggestionContext
        {
            public AutocompleteSuggestion Suggestion { get; }
            public IGH_Param Param { get; }
            public IGH_Component OwnerComponent { get; }
            public bool IsOutput { get; }

            public SuggestionContext(AutocompleteSuggestion suggestion, IGH_Param param,
                IGH_Component owner, bool isOutput)
            {
                Suggestion = suggestion;
                Param = param;
                OwnerComponent = owner;
                IsOutput = isOutput;
            }
        }
    }
}
