/*
 * Dialog that lists the document's objects grouped by library and then by component type, each
 * with a count of placed instances. Load measures the splitter and calls BuildData once;
 * BuildGroups makes the cached _allGroups, and RebuildTree redraws the tree from that cache after
 * every keystroke in the search box. Hovering or selecting a node selects the matching objects on
 * the active canvas, and clicking an instance moves the canvas view to it. Closing the form
 * deselects everything on the active canvas.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;

namespace Bedrock.ComponentSearch
{
    /// <summary>
    /// A small, resizable Win-Forms dialog that lists every GH plugin used in
    /// the current document → every component type that comes from it → every
    /// placed instance. Selecting a component type highlights all its instances
    /// in the active canvas.
    /// </summary>
    internal sealed class ComponentSearchForm : Form
    {
        private readonly GH_Document _doc;
        private readonly TextBox _searchBox;
        private readonly TreeView _tree;
        private readonly ListView _instances;
        private readonly Label _status;
        /// <summary>
        /// Remembers the last hovered node so that repeated hover events on the same node do
        /// nothing.
        /// </summary>
        private TreeNode? _lastHoveredNode;

        // Cached grouping — rebuilt on open only.
        private List<PluginGroup> _allGroups = new List<PluginGroup>();

        public ComponentSearchForm(GH_Document doc)
        {
            _doc = doc;

            Text = "Component Search";
            Size = new System.Drawing.Size(700, 500);
            MinimumSize = new System.Drawing.Size(500, 350);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowIcon = false;
            ShowInTaskbar = false;

            // Root layout
            var panel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 3,
                ColumnCount = 1,
                Padding = new Padding(0),
            };
            // Three rows: a fixed 32-pixel search row, the splitter taking all remaining height,
            // and a fixed 24-pixel status row.
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));

            // Search box
            _searchBox = new TextBox
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(4, 6, 4, 2),
            };
            // The filter is applied to the cached groups, so typing never rescans the document.
            _searchBox.TextChanged += (s, e) => RebuildTree();
            panel.Controls.Add(_searchBox, 0, 0);

            // Splitter
            var split = new SplitContainer
            {
                Dock = DockStyle.Fill,
            };
            
            // Tree view (left panel)
            _tree = new TreeView
            {
                Dock = DockStyle.Fill,
                HideSelection = false,
                ShowRootLines = true,
            };
            _tree.AfterSelect += OnTreeAfterSelect;
            _tree.NodeMouseHover += OnNodeHover;
            _tree.NodeMouseDoubleClick += OnNodeDoubleClick;
            split.Panel1.Controls.Add(_tree);

            // Instance list (right panel)
            _instances = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false,
                HideSelection = false,
            };
            _instances.Columns.Add("Name / Nickname", 190);
            _instances.Columns.Add("Position", 100);
            _instances.Click += OnInstanceClick;
            _instances.DoubleClick += OnInstanceDoubleClick;
            split.Panel2.Controls.Add(_instances);

            panel.Controls.Add(split, 0, 1);

            // Status bar
            _status = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(4, 0, 0, 0),
                BorderStyle = BorderStyle.FixedSingle,
            };
            panel.Controls.Add(_status, 0, 2);

            Controls.Add(panel);

            // Leaves the canvas with nothing selected, so the highlighted instances do not stay
            // selected after the dialog closes.
            FormClosed += (s, e) => ClearHighlight();

            Load += (s, e) =>
            {
                // Runs in Load because the splitter's real width is known only then; the tree pane
                // gets two fifths of it.
                split.SplitterDistance = split.Width * 2 / 5;
                BuildData();
            };
        }

        // ------------------------------------------------------------------ //
        //  Data model
        // ------------------------------------------------------------------ //

        private sealed class PluginGroup
        {
            public string PluginName { get; }
            public List<ComponentType> Types { get; set; } = new List<ComponentType>();
            public PluginGroup(string name) { PluginName = name; }
        }

        private sealed class ComponentType
        {
            public string TypeName { get; }
            /// <summary>
            /// Holds the list built by BuildGroups, so the tree, the instance list and the
            /// highlight helpers all work on the same objects.
            /// </summary>
            public List<IGH_DocumentObject> Instances { get; }
            public ComponentType(string name, List<IGH_DocumentObject> instances)
            {
                TypeName = name;
                Instances = instances;
            }
        }

        // ------------------------------------------------------------------ //
        //  Build
        // ------------------------------------------------------------------ //

        private void BuildData()
        {
            _allGroups = BuildGroups(_doc);
            RebuildTree();

            // The totals are computed once from the unfiltered groups, so the status line does not
            // change as the filter text changes.
            var totalTypes = _allGroups.Sum(g => g.Types.Count);
            var totalInstances = _allGroups.Sum(g => g.Types.Sum(t => t.Instances.Count));
            _status.Text = $"  {totalTypes} component types  ·  {totalInstances} instances total";
        }

        private void RebuildTree()
        {
            // Trimmed and lowercased, then matched as a substring of the lowercased type name.
            // Example: " Curve " becomes "curve" and matches "Divide Curve".
            var filter = _searchBox.Text.Trim().ToLowerInvariant();
            _tree.BeginUpdate();
            _tree.Nodes.Clear();

            foreach (var group in _allGroups)
            {
                // With no filter the group's own list is reused; otherwise a new filtered list is
                // made and the group is left unchanged.
                var filteredTypes = string.IsNullOrEmpty(filter)
                    ? group.Types
                    : group.Types.Where(t => t.TypeName.ToLowerInvariant().Contains(filter)).ToList();

                // Groups with no matching types are left out, and each group's count includes only
                // the instances of the matching types.
                if (filteredTypes.Count == 0) continue;

                var groupCount = filteredTypes.Sum(t => t.Instances.Count);
                var groupNode = new TreeNode($"{group.PluginName}  ({groupCount})")
                {
                    Tag = group,
                };

                foreach (var type in filteredTypes)
                {
                    // Do NOT highlight at build time — only at selection time.
                    // Highlighting here would leave the last plugin's components
                    // stuck on as "selected" on the canvas for the entire session.
                    var typeNode = new TreeNode($"{type.TypeName}  ×{type.Instances.Count}")
                    {
                        Tag = type,
                    };
                    groupNode.Nodes.Add(typeNode);
                }

                // Plugins are expanded while a filter is active
                if (!string.IsNullOrEmpty(filter))
                    groupNode.Expand();

                _tree.Nodes.Add(groupNode);
            }

            _tree.EndUpdate();
        }

        // ------------------------------------------------------------------ //
        //  Selection & highlight
        // ------------------------------------------------------------------ //

        private void OnTreeAfterSelect(object sender, TreeViewEventArgs e)
        {
            // Selecting a type both highlights its instances and fills the right-hand list;
            // selecting a group highlights every instance of every type in it.
            if (e.Node?.Tag is ComponentType type)
            {
                HighlightInstances(type.Instances);
                PopulateInstanceList(type.Instances);
            }
            else if (e.Node?.Tag is PluginGroup group)
            {
                // Select all instances from all types in the group
                var allInstances = group.Types.SelectMany(t => t.Instances).ToList();
                HighlightInstances(allInstances);
                
                // Clear the instance list for plugin selection
                _instances.Items.Clear();
            }
        }

        private void OnNodeHover(object sender, TreeNodeMouseHoverEventArgs e)
        {
            // Only act when the hovered node actually changes — avoids the
            // feedback loop where ClearHighlight→DeselectAll fires AfterSelect
            // and clears the instance list + deselects the tree node.
            if (e.Node == _lastHoveredNode) return;
            _lastHoveredNode = e.Node;

            // Hovering highlights the same objects as selecting, but leaves the instance list
            // unchanged.
            if (e.Node?.Tag is ComponentType type)
            {
                HighlightInstances(type.Instances);
            }
            else if (e.Node?.Tag is PluginGroup group)
            {
                var allInstances = group.Types.SelectMany(t => t.Instances).ToList();
                HighlightInstances(allInstances);
            }
        }

        private void OnNodeDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Only type nodes respond; the view jumps to the first instance in the type's list.
            if (e.Node?.Tag is ComponentType type && type.Instances.Count > 0)
            {
                JumpTo(type.Instances[0]);
            }
        }

        private void OnInstanceClick(object sender, EventArgs e)
        {
            if (_instances.SelectedItems.Count == 0) return;
            if (_instances.SelectedItems[0].Tag is IGH_DocumentObject obj)
                JumpTo(obj);
        }

        private void OnInstanceDoubleClick(object sender, EventArgs e)
        {
            // A double click is handled the same way as a single click.
            OnInstanceClick(sender, e);
        }

        // ------------------------------------------------------------------ //
        //  Instance list
        // ------------------------------------------------------------------ //

        private void PopulateInstanceList(List<IGH_DocumentObject> instances)
        {
            _instances.BeginUpdate();
            _instances.Items.Clear();

            foreach (var obj in instances)
            {
                var nick = obj.NickName;
                // Shows "nick  (Name)" only when the nickname is set and differs from the name;
                // otherwise it shows just the name, or "(unknown)" when the name is null.
                var displayName = !string.IsNullOrEmpty(nick) && nick != obj.Name
                    ? $"{nick}  ({obj.Name})"
                    : obj.Name ?? "(unknown)";

                // Objects without attributes fall back to an empty rectangle and are listed at (0,
                // 0); coordinates are rounded to whole units.
                var bounds = obj.Attributes?.Bounds ?? RectangleF.Empty;
                var pos = $"({bounds.X:0}, {bounds.Y:0})";

                var item = new ListViewItem(new[] { displayName, pos })
                {
                    Tag = obj,
                };
                _instances.Items.Add(item);
            }

            _instances.EndUpdate();
        }

        // ------------------------------------------------------------------ //
        //  Canvas highlight
        // ------------------------------------------------------------------ //

        private static void HighlightInstances(List<IGH_DocumentObject> instances)
        {
            // Works on the active canvas's document, which is the document whose selection is
            // cleared and redrawn.
            var canvas = Instances.ActiveCanvas;
            if (canvas?.Document == null) return;

            // Clear previous selection
            canvas.Document.DeselectAll();

            // Select all instances of the clicked type
            foreach (var obj in instances)
            {
                if (obj?.Attributes != null)
                    obj.Attributes.Selected = true;
            }

            // The refresh is needed for the changed selection state to appear on the canvas.
            canvas.Refresh();
        }

        private static void ClearHighlight()
        {
            var canvas = Instances.ActiveCanvas;
            if (canvas?.Document == null) return;
            canvas.Document.DeselectAll();
            canvas.Refresh();
        }

        private static void JumpTo(IGH_DocumentObject obj)
        {
            var canvas = Instances.ActiveCanvas;
            // Like the highlight helpers, this returns when the canvas has no document.
            if (canvas?.Document == null || obj?.Attributes == null) return;

            // Select the target
            canvas.Document.DeselectAll();
            obj.Attributes.Selected = true;

            // Center the view on it
            var bounds = obj.Attributes.Bounds;
            // The inflated bounds are the canvas area the view should show, with 200 units of
            // margin on every side.
            bounds.Inflate(200, 200); // some padding around the object
            var viewport = canvas.Viewport.ScreenPort;
            // The screen port is shrunk by 5 pixels on each side, so the framed area stays clear
            // of the control's border.
            viewport.Inflate(-5, -5);
            var namedView = new GH_NamedView(viewport, bounds);
            namedView.SetToViewport(canvas, 500);
        }

        // ------------------------------------------------------------------ //
        //  Build helpers
        // ------------------------------------------------------------------ //

        private static List<PluginGroup> BuildGroups(GH_Document doc)
        {
            // With a null document the form shows an empty tree and zero totals.
            if (doc == null) return new List<PluginGroup>();

            var server = Instances.ComponentServer;

            // Map GUID → plugin name
            var libraryToPlugin = new Dictionary<Guid, string>();
            // Libraries with a blank name are listed as "Unknown"; if two libraries share an Id,
            // the later one's name replaces the earlier one.
            foreach (var lib in server.Libraries)
            {
                if (lib == null) continue;
                libraryToPlugin[lib.Id] = string.IsNullOrEmpty(lib.Name) ? "Unknown" : lib.Name;
            }

            // Group instances by their component GUID
            var instanceByType = new Dictionary<Guid, (string name, string plugin, List<IGH_DocumentObject> objs)>();
            foreach (var obj in doc.Objects)
            {
                // Objects are keyed by component GUID, so every object of one type shares a single
                // list, and the proxy lookup happens once for each GUID.
                var guid = obj.ComponentGuid;
                if (!instanceByType.ContainsKey(guid))
                {
                    var proxy = server.EmitObjectProxy(guid);
                    var compName = proxy?.Desc?.Name ?? "Unknown";
                    var plugin = "Unknown";
                    // Types whose proxy or library cannot be resolved fall into the "Unknown"
                    // group.
                    if (proxy != null && libraryToPlugin.TryGetValue(proxy.LibraryGuid, out var p))
                        plugin = p;
                    instanceByType[guid] = (compName, plugin, new List<IGH_DocumentObject>());
                }
                instanceByType[guid].objs.Add(obj);
            }

            // Group by plugin
            var pluginMap = new Dictionary<string, PluginGroup>();
            // Groups are keyed by plugin name, so libraries with the same name end up in one
            // group.
            foreach (var (typeName, pluginName, objs) in instanceByType.Values)
            {
                if (!pluginMap.TryGetValue(pluginName, out var group))
                {
                    group = new PluginGroup(pluginName);
                    pluginMap[pluginName] = group;
                }
                group.Types.Add(new ComponentType(typeName, objs));
            }

            // Sort: alphabetical plugins, alphabetical types inside
            return pluginMap.Values
                .OrderBy(g => g.PluginName)
                .Select(g => { g.Types = g.Types.OrderBy(t => t.TypeName).ToList(); return g; })
                .ToList();
        }
    }
}
