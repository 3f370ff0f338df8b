/*
 * Builds a single "Bedrock" dropdown menu and adds it to the menu strip of the Grasshopper
 * document editor. Each item either runs a command on the active canvas document, flips a static
 * config flag and enables or disables the matching manager, or opens a small dialog that edits a
 * config value. Build must run once; after it does, the static list of shortcut-capable items is
 * handed to Grasshopper through the AggregateShortcutMenuItems event. The snap items and the
 * AntiFreeze spinner are kept in static fields so that the named handlers further down can reach
 * them after Build returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Bedrock.Commands;
using Bedrock.Snapping;
using Bedrock.WireDisplay;
using Bedrock.PreviewSelected;
using Bedrock.GroupZSort;
using Bedrock.AntiFreeze;
using Bedrock.WireShape;
using Bedrock.McpServer;
using Bedrock.Refresher;
using Bedrock.ComponentSearch;
using Bedrock.UnloadedComponents;

namespace Bedrock
{
    /// <summary>
    /// Static because the menu lives for the whole editor session and its handlers are shared
    /// static methods; all state below is process-wide.
    /// </summary>
    internal static class MenuBuilder
    {
        /// <summary>
        /// Collects the items that carry a shortcut or toggle so AggregateMenuItems can append them
        /// to Grasshopper's shortcut menu list; items such as Panel Colour, thresholds and dialogs
        /// are deliberately left out of it.
        /// </summary>
        private static List<ToolStripMenuItem> menuItems = new List<ToolStripMenuItem>();
        /// <summary>
        /// These three are fields rather than locals so SnapToggleClick can enable or disable them
        /// together; Build assigns all three before any click can reach that handler.
        /// </summary>
        private static ToolStripMenuItem? snapEdges;
        private static ToolStripMenuItem? snapCenters;
        private static ToolStripMenuItem? snapWires;
        /// <summary>
        /// Kept so SetAntiFreezeTimeout can push a value back into the control when the timeout is
        /// set from code rather than from the spinner itself.
        /// </summary>
        private static NumericUpDown? antiFreezeSpinner;
        /// <summary>
        /// Guards Build so that repeated calls never add a second Bedrock menu or subscribe
        /// AggregateMenuItems twice.
        /// </summary>
        private static bool _menuInitialized;

        /// <summary>
        /// Creates every item, attaches its handler, orders the dropdown with separators, then adds
        /// the finished menu to the strip. The wireShapePatchSuccess flag only decides whether the
        /// Wire Shape submenu is usable.
        /// </summary>
        public static void Build(GH_DocumentEditor editor, bool wireShapePatchSuccess)
        {
            // The flag is set before the menu strip is searched, so Build does its work at most
            // once per process, even when no strip is found on that first call.
            if (_menuInitialized)
                return;
            _menuInitialized = true;

            // The editor holds its menu strip somewhere in its control tree, so a recursive
            // depth-first search is used instead of a direct property.
            GH_MenuStrip? menustrip = FindControl<GH_MenuStrip>(editor);
            if (menustrip == null)
                return;

            // Starts a fresh list so the shortcut aggregation only sees items created by this
            // build.
            menuItems = new List<ToolStripMenuItem>();

            ToolStripMenuItem bedrockMenu = new ToolStripMenuItem("Bedrock");

            // ShortcutKeys is read from the shared registry by action key, which keeps the menu
            // and any other shortcut handling bound to the same key combination.
            ToolStripMenuItem addParamLeft = new ToolStripMenuItem
            {
                Text = "Add Param Left",
                ShortcutKeys = ShortcutRegistry.Shortcuts[ShortcutRegistry.AddParamLeft],
                ToolTipText = "Insert description parameters to the left of selected objects",
            };
            // The active canvas is read at click time rather than captured at build time, because
            // the open document can change between build and click. A missing canvas or document
            // makes the click do nothing.
            addParamLeft.Click += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                    doc.ScheduleSolution(1, d => AddParamLeftCommand.Execute(d));
            };
            menuItems.Add(addParamLeft);

            ToolStripMenuItem addParamRight = new ToolStripMenuItem
            {
                Text = "Add Param Right",
                ShortcutKeys = ShortcutRegistry.Shortcuts[ShortcutRegistry.AddParamRight],
                ToolTipText = "Insert description parameters to the right of selected objects",
            };
            addParamRight.Click += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                    doc.ScheduleSolution(1, d => AddParamRightCommand.Execute(d));
            };
            menuItems.Add(addParamRight);

            ToolStripMenuItem duplicateItem = new ToolStripMenuItem
            {
                Text = "Duplicate",
                ShortcutKeys = ShortcutRegistry.Shortcuts[ShortcutRegistry.DuplicateComponent],
                ToolTipText = "Duplicate selected components and groups below the originals",
            };
            // Duplicate runs directly on the document, unlike the neighbouring commands that are
            // deferred into ScheduleSolution with a 1 ms delay and receive the document from its
            // callback.
            duplicateItem.Click += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                    DuplicateCommand.Execute(doc);
            };
            menuItems.Add(duplicateItem);

            ToolStripMenuItem renameFromSource = new ToolStripMenuItem
            {
                Text = "Rename From Source",
                ShortcutKeys = ShortcutRegistry.Shortcuts[ShortcutRegistry.RenameFromSource],
                ToolTipText = "Set nickname of selected parameters to their first source's nickname",
            };
            renameFromSource.Click += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                    doc.ScheduleSolution(1, d => RenameFromSourceCommand.Execute(d));
            };
            menuItems.Add(renameFromSource);

            ToolStripMenuItem renameFromRecipient = new ToolStripMenuItem
            {
                Text = "Rename From Recipient",
                ShortcutKeys = ShortcutRegistry.Shortcuts[ShortcutRegistry.RenameFromRecipient],
                ToolTipText = "Set nickname of selected parameters to their first recipient's nickname",
            };
            renameFromRecipient.Click += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                    doc.ScheduleSolution(1, d => RenameFromRecipientCommand.Execute(d));
            };
            menuItems.Add(renameFromRecipient);

            ToolStripMenuItem removeParam = new ToolStripMenuItem
            {
                Text = "Remove Param",
                ShortcutKeys = ShortcutRegistry.Shortcuts[ShortcutRegistry.RemoveParam],
                ToolTipText = "Remove selected standalone parameters and reconnect wires through them",
            };
            removeParam.Click += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                    doc.ScheduleSolution(1, d => RemoveParamCommand.Execute(d));
            };
            menuItems.Add(removeParam);

            ToolStripMenuItem layoutSelection = new ToolStripMenuItem
            {
                Text = "Layout Selection",
                ShortcutKeys = ShortcutRegistry.Shortcuts[ShortcutRegistry.LayoutSelection],
                ToolTipText = "Sort and align selected components by data-flow depth",
            };
            layoutSelection.Click += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                    doc.ScheduleSolution(1, d => LayoutCommand.Execute(d));
            };
            menuItems.Add(layoutSelection);

            ToolStripMenuItem mergeInputs = new ToolStripMenuItem
            {
                Text = "Merge Inputs",
                ShortcutKeys = ShortcutRegistry.Shortcuts[ShortcutRegistry.MergeInputs],
                ToolTipText = "Insert Merge components for every input with multiple sources",
            };
            mergeInputs.Click += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                    doc.ScheduleSolution(1, d => MergeInputsCommand.Execute(d));
            };
            menuItems.Add(mergeInputs);

            // Items are created in one order but added to the dropdown here in a grouped order:
            // parameter insertion and removal, layout and merge, duplicate, then the two rename
            // commands.
            bedrockMenu.DropDownItems.Add(addParamLeft);
            bedrockMenu.DropDownItems.Add(addParamRight);
            bedrockMenu.DropDownItems.Add(removeParam);
            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());
            bedrockMenu.DropDownItems.Add(layoutSelection);
            bedrockMenu.DropDownItems.Add(mergeInputs);
            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());
            bedrockMenu.DropDownItems.Add(duplicateItem);
            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());
            bedrockMenu.DropDownItems.Add(renameFromSource);
            bedrockMenu.DropDownItems.Add(renameFromRecipient);

            // The initial check state comes from the saved config, so the menu shows the setting
            // carried over from before the build.
            ToolStripMenuItem propagateRenameToggle = new ToolStripMenuItem
            {
                Text = "Propagate Rename",
                CheckOnClick = true,
                Checked = PropagateRenameConfig.Enabled,
                ToolTipText = "Automatically propagate nickname changes through connected parameter chains",
            };
            // With CheckOnClick set, WinForms flips Checked before Click is raised, so
            // item.Checked already holds the new state. It is saved to config first and then the
            // manager is switched on or off to match.
            propagateRenameToggle.Click += (s, e) =>
            {
                if (s is ToolStripMenuItem item)
                {
                    PropagateRenameConfig.Enabled = item.Checked;
                    if (item.Checked)
                        PropagateRenameManager.Enable();
                    else
                        PropagateRenameManager.Disable();
                }
            };
            menuItems.Add(propagateRenameToggle);

            bedrockMenu.DropDownItems.Add(propagateRenameToggle);
            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());

            // Like Duplicate, this command runs immediately on the document instead of through a
            // scheduled solution.
            ToolStripMenuItem replaceRelayItem = new ToolStripMenuItem
            {
                Text = "Replace Relay → Param",
                ShortcutKeys = ShortcutRegistry.Shortcuts[ShortcutRegistry.ReplaceRelayWithParam],
                ToolTipText = "Replace selected relays with Param_GenericObject, preserving all connections",
            };
            replaceRelayItem.Click += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                    ReplaceRelayCommand.Execute(doc);
            };
            menuItems.Add(replaceRelayItem);

            bedrockMenu.DropDownItems.Add(replaceRelayItem);
            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());

            ToolStripMenuItem toggleWireDisplayItem = new ToolStripMenuItem
            {
                Text = "Toggle Wire Display",
                ShortcutKeys = ShortcutRegistry.Shortcuts[ShortcutRegistry.ToggleWireDisplay],
                ToolTipText = "Cycle wire display for selected components: Default → Faint → Hidden",
            };
            toggleWireDisplayItem.Click += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                    ToggleWireDisplayCommand.Execute(doc);
            };
            menuItems.Add(toggleWireDisplayItem);

            bedrockMenu.DropDownItems.Add(toggleWireDisplayItem);
            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());

            ToolStripMenuItem cycleDataMappingItem = new ToolStripMenuItem
            {
                Text = "Cycle Data Mapping",
                ShortcutKeys = ShortcutRegistry.Shortcuts[ShortcutRegistry.CycleDataMapping],
                ToolTipText = "Cycle flatten/graft on selected parameter inputs: None → Flatten → Graft → None",
            };
            cycleDataMappingItem.Click += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                    CycleDataMappingCommand.Execute(doc);
            };
            menuItems.Add(cycleDataMappingItem);

            bedrockMenu.DropDownItems.Add(cycleDataMappingItem);
            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());

            // This label is a placeholder; the DropDownOpening handler below rewrites it from the
            // document's current state each time the menu opens.
            ToolStripMenuItem toggleParamDisplay = new ToolStripMenuItem
            {
                Text = "Param Display: Icon",
                ToolTipText = "Toggle standalone parameters between icon and text display",
            };
            toggleParamDisplay.Click += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                    ToggleIconDisplayCommand.ExecuteForParams(doc);
            };
            menuItems.Add(toggleParamDisplay);

            bedrockMenu.DropDownItems.Add(toggleParamDisplay);

            ToolStripMenuItem toggleComponentDisplay = new ToolStripMenuItem
            {
                Text = "Component Display: Icon",
                ToolTipText = "Toggle components between icon and text display",
            };
            toggleComponentDisplay.Click += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                    ToggleIconDisplayCommand.ExecuteForComponents(doc);
            };
            menuItems.Add(toggleComponentDisplay);

            bedrockMenu.DropDownItems.Add(toggleComponentDisplay);
            // Opening the Bedrock menu refreshes both display labels, so the text reflects the
            // current document rather than the last click. With no active document the previous
            // labels stay.
            bedrockMenu.DropDownOpening += (s, e) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc != null)
                {
                    toggleParamDisplay.Text    = $"Param Display: {ToggleIconDisplayCommand.GetParamState(doc)}";
                    toggleComponentDisplay.Text = $"Component Display: {ToggleIconDisplayCommand.GetComponentState(doc)}";
                }
            };

            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());

            // ── Panel Colour ──────────────────────────────────────────────────────
            ToolStripMenuItem panelColourItem = new ToolStripMenuItem
            {
                Text = PanelDefaultsConfig.HasDefaultColour ? "Panel Colour: Custom" : "Panel Colour: Default",
                ToolTipText = "Set a default colour for newly placed panels",
            };
            // Opens a colour picker seeded with the saved default, or a fixed fallback colour when
            // none is set. Only an OK result saves the colour, marks it as set and changes the
            // label to Custom; Cancel leaves the config untouched.
            panelColourItem.Click += (s, e) =>
            {
                using ColorDialog dlg = new ColorDialog
                {
                    FullOpen  = true,
                    AnyColor  = true,
                    Color     = PanelDefaultsConfig.HasDefaultColour
                                    ? PanelDefaultsConfig.DefaultColour
                                    : Color.FromArgb(255, 255, 250, 230),
                };
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    PanelDefaultsConfig.DefaultColour    = dlg.Color;
                    PanelDefaultsConfig.HasDefaultColour = true;
                    panelColourItem.Text = "Panel Colour: Custom";
                }
            };
            bedrockMenu.DropDownItems.Add(panelColourItem);

            ToolStripMenuItem resetPanelColour = new ToolStripMenuItem
            {
                Text = "Reset Panel Colour",
                ToolTipText = "Remove custom panel colour — new panels will use Grasshopper defaults",
            };
            // Clears the stored panel colour and returns the label to Default, so both colour
            // items stay consistent with PanelDefaultsConfig.
            resetPanelColour.Click += (s, e) =>
            {
                PanelDefaultsConfig.Clear();
                panelColourItem.Text = "Panel Colour: Default";
            };
            bedrockMenu.DropDownItems.Add(resetPanelColour);

            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());

            // ── Snapping ──────────────────────────────────────────────────────────
            ToolStripMenuItem snapEnableItem = new ToolStripMenuItem
            {
                Text = "Enable Snapping",
                CheckOnClick = true,
                Checked = SnapConfig.GlobalToggle,
            };
            // This toggle greys out the three snap options while it is off; at build time they
            // start greyed out when GlobalToggle is off.
            snapEnableItem.Click += SnapToggleClick;
            menuItems.Add(snapEnableItem);
            bedrockMenu.DropDownItems.Add(snapEnableItem);

            // Each snap option keeps its own saved check state even while disabled, so turning the
            // global toggle back on restores the previous selection.
            snapEdges = new ToolStripMenuItem
            {
                Text = "Snap to Edges",
                CheckOnClick = true,
                Checked = SnapConfig.SnapToEdges,
                Enabled = SnapConfig.GlobalToggle,
            };
            snapEdges.Click += SnapEdgesClick;
            menuItems.Add(snapEdges);
            bedrockMenu.DropDownItems.Add(snapEdges);

            snapCenters = new ToolStripMenuItem
            {
                Text = "Snap to Centers",
                CheckOnClick = true,
                Checked = SnapConfig.SnapToCenters,
                Enabled = SnapConfig.GlobalToggle,
            };
            snapCenters.Click += SnapCentersClick;
            menuItems.Add(snapCenters);
            bedrockMenu.DropDownItems.Add(snapCenters);

            snapWires = new ToolStripMenuItem
            {
                Text = "Snap to Wires",
                CheckOnClick = true,
                Checked = SnapConfig.SnapToWires,
                Enabled = SnapConfig.GlobalToggle,
            };
            snapWires.Click += SnapWiresClick;
            menuItems.Add(snapWires);
            bedrockMenu.DropDownItems.Add(snapWires);

            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());

            // ── Wire Display by Length submenu ────────────────────────────────────
            ToolStripMenuItem wireDisplaySubMenu = new ToolStripMenuItem("Wire Display by Length");

            var wireDisplayToggle = new ToolStripMenuItem
            {
                Text = "Enabled",
                CheckOnClick = true,
                Checked = WireDisplayConfig.Enabled,
            };
            // The toggle is added to the shortcut list, but the two threshold items below are not,
            // since they open input dialogs.
            wireDisplayToggle.Click += WireDisplayToggleClick;
            menuItems.Add(wireDisplayToggle);
            wireDisplaySubMenu.DropDownItems.Add(wireDisplayToggle);

            wireDisplaySubMenu.DropDownItems.Add(new ToolStripSeparator());

            // The label rounds the threshold to a whole number of pixels, e.g. a stored 250.6
            // shows as "251 px".
            var faintThresholdItem = new ToolStripMenuItem
            {
                Text = $"Faint threshold: {WireDisplayConfig.FaintThreshold:0} px",
                ToolTipText = "Wires longer than this distance are shown faint",
            };
            faintThresholdItem.Click += WireDisplayFaintThresholdClick;
            wireDisplaySubMenu.DropDownItems.Add(faintThresholdItem);

            var hiddenThresholdItem = new ToolStripMenuItem
            {
                Text = $"Hidden threshold: {WireDisplayConfig.HiddenThreshold:0} px",
                ToolTipText = "Wires longer than this distance are hidden",
            };
            hiddenThresholdItem.Click += WireDisplayHiddenThresholdClick;
            wireDisplaySubMenu.DropDownItems.Add(hiddenThresholdItem);

            bedrockMenu.DropDownItems.Add(wireDisplaySubMenu);

            // ── Wire Shape submenu ───────────────────────────────────────────────
            ToolStripMenuItem wireShapeSubMenu = new ToolStripMenuItem("Wire Shape");
            // When the wire-shape patch did not apply, the whole submenu is greyed out so its
            // handlers cannot be reached.
            wireShapeSubMenu.Enabled = wireShapePatchSuccess;

            // One item per WireType value, in enum order; the item whose value matches the saved
            // type starts checked, so exactly one is checked at build time.
            foreach (WireType wt in Enum.GetValues(typeof(WireType)))
            {
                // CheckOnClick is off because the items act as a radio group: WireShapeClick sets
                // the checks itself, and a second click on the active item must not uncheck it.
                var item = new ToolStripMenuItem(wt.ToString())
                {
                    CheckOnClick = false,
                    Checked      = WireShapeConfig.ActiveWireType == wt,
                };
                // The enum value is stored in Tag so the shared click handler can tell which item
                // was clicked without parsing the text.
                item.Tag = wt;
                item.Click += WireShapeClick;
                wireShapeSubMenu.DropDownItems.Add(item);
            }
            bedrockMenu.DropDownItems.Add(wireShapeSubMenu);

            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());

            // ── Group Z-Sort ──────────────────────────────────────────────────────
            ToolStripMenuItem groupZSortToggle = new ToolStripMenuItem
            {
                Text = "Auto Z-Sort Groups",
                CheckOnClick = true,
                Checked = GroupZSortConfig.Enabled,
                ToolTipText = "Automatically sort group z-order so smaller and child groups appear on top",
            };
            groupZSortToggle.Click += GroupZSortToggleClick;
            menuItems.Add(groupZSortToggle);

            bedrockMenu.DropDownItems.Add(groupZSortToggle);

            // ── Quick Groups submenu ──────────────────────────────────────────────
            ToolStripMenuItem quickGroupMenu = new ToolStripMenuItem("Quick Groups")
            {
                ToolTipText = "Press Alt+1 through Alt+5 to wrap selected objects in a coloured group",
            };

            // Five fixed slots, numbered 1 to 5 in labels and in shortcut keys, while
            // GroupPresetConfig and CreateGroupCommand use zero-based indices 0 to 4.
            for (int i = 0; i < 5; i++)
            {
                // A for-loop variable is one variable shared by every iteration, so without this
                // copy every click handler would see i after the loop ends, which is 5.
                int slot = i; // capture
                // Builds the registry key from the one-based number, e.g. slot 0 reads
                // "QuickGroup1".
                string shortcutAction = $"QuickGroup{slot + 1}";
                string slotName = GroupPresetConfig.GetName(slot);
                // An empty or null preset name gives a plain "Slot 1" label; otherwise the name is
                // appended, e.g. "Slot 2: Review".
                var slotItem = new ToolStripMenuItem(string.IsNullOrEmpty(slotName) ? $"Slot {slot + 1}" : $"Slot {slot + 1}: {slotName}")
                {
                    ShortcutKeys = ShortcutRegistry.Shortcuts[shortcutAction],
                };
                slotItem.Click += (s, e) =>
                {
                    GH_Document? doc = Instances.ActiveCanvas?.Document;
                    if (doc != null)
                        CreateGroupCommand.Execute(doc, slot);
                };
                menuItems.Add(slotItem);
                quickGroupMenu.DropDownItems.Add(slotItem);
            }

            quickGroupMenu.DropDownItems.Add(new ToolStripSeparator());
            var configureItem = new ToolStripMenuItem("Configure…");
            // Opens the settings form modally; the changes are applied and the labels rebuilt only
            // when the form closes with OK.
            configureItem.Click += (s, e) =>
            {
                using var form = new QuickGroupSettingsForm();
                if (form.ShowDialog() == DialogResult.OK)
                {
                    form.ApplySettings();
                    // Refresh menu labels
                    int idx = 0;
                    // Walks the submenu in order and counts only the slot items, so idx lines up
                    // with the slot index used at build time.
                    foreach (var obj in quickGroupMenu.DropDownItems)
                    {
                        // Slot items are recognised by having shortcut keys; the separator is not
                        // a ToolStripMenuItem, and the Configure item has no shortcut, so both are
                        // skipped.
                        if (obj is ToolStripMenuItem item && item.ShortcutKeys != Keys.None)
                        {
                            string name = GroupPresetConfig.GetName(idx);
                            item.Text = string.IsNullOrEmpty(name) ? $"Slot {idx + 1}" : $"Slot {idx + 1}: {name}";
                            idx++;
                        }
                    }
                }
            };
            quickGroupMenu.DropDownItems.Add(configureItem);

            bedrockMenu.DropDownItems.Add(quickGroupMenu);

            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());

            // ── AntiFreeze ────────────────────────────────────────────────────────
            ToolStripMenuItem antiFreezeMenu = new ToolStripMenuItem("AntiFreeze")
            {
                ToolTipText = "Abort solutions that exceed the timeout limit",
            };

            // A disabled item used as a caption, so it shows as text but cannot be clicked.
            ToolStripMenuItem antiFreezeCaption = new ToolStripMenuItem("Timeout in seconds  (0 = off)")
            {
                Enabled = false,
            };
            antiFreezeMenu.DropDownItems.Add(antiFreezeCaption);

            // The range is 0 to 300 seconds in whole numbers, and 0 is the value
            // SetAntiFreezeTimeout treats as off.
            antiFreezeSpinner = new NumericUpDown
            {
                Minimum       = 0,
                Maximum       = 300,
                Value         = AntiFreezeConfig.TimeoutSeconds,
                Width         = 160,
                DecimalPlaces = 0,
            };
            // Each change of value goes straight to SetAntiFreezeTimeout, so arrow-key steps take
            // effect without any confirm step.
            antiFreezeSpinner.ValueChanged += (s, e) =>
                SetAntiFreezeTimeout((int)antiFreezeSpinner.Value);

            // A bare NumericUpDown cannot sit in a dropdown, so it is wrapped in a
            // ToolStripControlHost subclass that also keeps arrow keys for the spinner.
            antiFreezeMenu.DropDownItems.Add(new SpinnerToolStripItem(antiFreezeSpinner));
            // A disabled hint item whose font is one point smaller than the system menu font and
            // italic.
            antiFreezeMenu.DropDownItems.Add(new ToolStripMenuItem("Use ↑ ↓ arrow keys to adjust")
            {
                Enabled = false,
                Font    = new Font(
                    SystemFonts.MenuFont.FontFamily,
                    SystemFonts.MenuFont.Size - 1f,
                    FontStyle.Italic),
            });

            // keep spinner focused whenever this dropdown opens
            antiFreezeMenu.DropDownOpened += (s, e) => antiFreezeSpinner.Select();

            bedrockMenu.DropDownItems.Add(antiFreezeMenu);

            // ── MCP Server ───────────────────────────────────────────────────────
            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());

            ToolStripMenuItem mcpServerMenu = new ToolStripMenuItem("MCP Server")
            {
                ToolTipText = "Model Context Protocol server for AI integration",
            };

            ToolStripMenuItem mcpEnableToggle = new ToolStripMenuItem
            {
                Text = "Enabled",
                CheckOnClick = true,
                Checked = McpServerConfig.Enabled,
            };
            // Same pattern as the other toggles: the flipped check state is saved to config, then
            // the server is started or stopped to match.
            mcpEnableToggle.Click += (s, ev) =>
            {
                if (s is ToolStripMenuItem item)
                {
                    McpServerConfig.Enabled = item.Checked;
                    if (item.Checked)
                        McpServerManager.Start();
                    else
                        McpServerManager.Stop();
                }
            };
            menuItems.Add(mcpEnableToggle);
            mcpServerMenu.DropDownItems.Add(mcpEnableToggle);

            ToolStripMenuItem mcpPortItem = new ToolStripMenuItem
            {
                Text = $"Port: {McpServerConfig.Port}",
                ToolTipText = "TCP port for the MCP server (requires restart)",
            };
            // The input dialog is prefilled with the current port. A cancelled dialog or an
            // invalid entry leaves both the config and the label unchanged.
            mcpPortItem.Click += (s, ev) =>
            {
                string? result = ShowInputDialog(
                    "MCP server port:",
                    McpServerConfig.Port.ToString());
                // Accepts only whole numbers from 1 to 65535, e.g. "8080" is saved while "0",
                // "70000" or "abc" are ignored without any message.
                if (result != null && int.TryParse(result, out int p) && p > 0 && p < 65536)
                {
                    McpServerConfig.Port = p;
                    mcpPortItem.Text = $"Port: {p}";
                }
            };
            mcpServerMenu.DropDownItems.Add(mcpPortItem);

            bedrockMenu.DropDownItems.Add(mcpServerMenu);

            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());

            // ── Preview Selected ──────────────────────────────────────────────────
            ToolStripMenuItem previewSelectedToggle = new ToolStripMenuItem
            {
                Text = "Preview Selected",
                CheckOnClick = true,
                Checked = PreviewSelectedManager.Enabled,
                ToolTipText = "Show viewport preview for selected hidden objects without changing Preview On/Off",
            };
            // Unlike the other toggles, the manager's own state is flipped here and item.Checked
            // is not read; the check mark is flipped separately by CheckOnClick.
            previewSelectedToggle.Click += (s, ev) => PreviewSelectedManager.Toggle();
            menuItems.Add(previewSelectedToggle);
            bedrockMenu.DropDownItems.Add(previewSelectedToggle);

            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());

            // ── Search ────────────────────────────────────────────────────────────
            ToolStripMenuItem compSearchMenu = new ToolStripMenuItem
            {
                Text    = "Component Search…",
                ToolTipText = "Browse all component types on the canvas grouped by plugin, with instance counts and navigation",
            };
            // The form gets the document active at click time and is shown modally, so it is
            // disposed only after the user closes it.
            compSearchMenu.Click += (s, ev) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                // With no active document the click does nothing and no empty form is opened.
                if (doc == null) return;
                using var form = new ComponentSearchForm(doc);
                form.ShowDialog();
            };
            bedrockMenu.DropDownItems.Add(compSearchMenu);

            ToolStripMenuItem unloadedMenu = new ToolStripMenuItem
            {
                Text    = "Unloaded Components…",
                ToolTipText = "Find and remove components from plugins that are not installed",
            };
            unloadedMenu.Click += (s, ev) =>
            {
                GH_Document? doc = Instances.ActiveCanvas?.Document;
                if (doc == null) return;
                using var form = new UnloadedComponentsForm(doc);
                form.ShowDialog();
            };
            bedrockMenu.DropDownItems.Add(unloadedMenu);

            bedrockMenu.DropDownItems.Add(new ToolStripSeparator());

            // ── Utilities ─────────────────────────────────────────────────────────
            ToolStripMenuItem refreshMenu = new ToolStripMenuItem
            {
                Text    = "Reload Grasshopper",
                ToolTipText = "Reload Grasshopper assemblies (restores open documents)",
            };
            refreshMenu.Click += (s, ev) => RefresherCommand.Execute();
            bedrockMenu.DropDownItems.Add(refreshMenu);

            // The menu is attached only after every item exists, so it never appears in a partly
            // built state.
            menustrip.Items.Add(bedrockMenu);

            // Subscribed once, guarded by the init flag, so each collected item is appended a
            // single time when Grasshopper gathers shortcut items.
            GH_DocumentEditor.AggregateShortcutMenuItems += AggregateMenuItems;
        }

        /// <summary>
        /// Hands every collected item to Grasshopper's shortcut aggregation; the null check skips
        /// any empty slot in the list.
        /// </summary>
        private static void AggregateMenuItems(object sender, GH_MenuShortcutEventArgs e)
        {
            foreach (ToolStripMenuItem menuItem in menuItems)
            {
                if (menuItem != null)
                    e.AppendItem(menuItem);
            }
        }

        /// <summary>
        /// Shared handler for every Wire Shape item: it saves the chosen type, updates the
        /// radio-style checks, then redraws the canvas.
        /// </summary>
        private static void WireShapeClick(object? sender, EventArgs e)
        {
            // Items without a WireType in Tag are ignored, so only the enum items built in Build
            // can change the setting.
            if (sender is ToolStripMenuItem clicked && clicked.Tag is WireType wt)
            {
                WireShapeConfig.ActiveWireType = wt;

                // Check only the clicked wire type among siblings
                if (clicked.OwnerItem is ToolStripMenuItem parent)
                {
                    // Each sibling is checked only when its Tag equals the chosen type; non-menu
                    // siblings such as separators are skipped.
                    foreach (var sibling in parent.DropDownItems)
                    {
                        if (sibling is ToolStripMenuItem s)
                            s.Checked = s.Tag is WireType swt && swt == wt;
                    }
                }

                // Redraws the active canvas so the new wire shape shows at once instead of on the
                // next repaint.
                Instances.ActiveCanvas?.Refresh();
            }
        }

        /// <summary>
        /// Saves the global flag, then enables or disables the three snap options to match the new
        /// state.
        /// </summary>
        private static void SnapToggleClick(object? sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem item)
            {
                SnapConfig.GlobalToggle = item.Checked;
                // Null-forgiving is used because Build assigns these fields before attaching this
                // handler.
                snapEdges!.Enabled = item.Checked;
                snapCenters!.Enabled = item.Checked;
                snapWires!.Enabled = item.Checked;
            }
        }

        /// <summary>
        /// Like the other two snap options, this only saves the already-flipped check state; the
        /// snapping code reads it from SnapConfig.
        /// </summary>
        private static void SnapEdgesClick(object? sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem item)
                SnapConfig.SnapToEdges = item.Checked;
        }

        private static void SnapCentersClick(object? sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem item)
                SnapConfig.SnapToCenters = item.Checked;
        }

        private static void SnapWiresClick(object? sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem item)
                SnapConfig.SnapToWires = item.Checked;
        }

        /// <summary>
        /// Saves the enabled flag and switches the wire display manager on or off to match.
        /// </summary>
        private static void WireDisplayToggleClick(object? sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem item)
            {
                WireDisplayConfig.Enabled = item.Checked;
                if (item.Checked)
                    WireDisplayManager.Enable();
                else
                    WireDisplayManager.Disable();
            }
        }

        /// <summary>
        /// Prompts for a new faint threshold, prefilled with the current value rounded to whole
        /// pixels.
        /// </summary>
        private static void WireDisplayFaintThresholdClick(object? sender, EventArgs e)
        {
            if (sender is not ToolStripMenuItem item) return;
            string? result = ShowInputDialog("Faint threshold (px):", WireDisplayConfig.FaintThreshold.ToString("0"));
            // Accepts any non-negative number that parses in the current culture, including
            // fractions; e.g. "-5" or empty text leaves the threshold unchanged.
            if (result != null && double.TryParse(result, out double v) && v >= 0)
            {
                WireDisplayConfig.FaintThreshold = v;
                item.Text = $"Faint threshold: {v:0} px";
                // Reprocesses the open document only while the feature is on, so a new threshold
                // takes effect at once; when it is off, the value is just stored for later.
                if (WireDisplayConfig.Enabled)
                    WireDisplayManager.ProcessCurrentDocument();
            }
        }

        /// <summary>
        /// Same flow as the faint threshold, applied to the length above which wires are hidden.
        /// </summary>
        private static void WireDisplayHiddenThresholdClick(object? sender, EventArgs e)
        {
            if (sender is not ToolStripMenuItem item) return;
            string? result = ShowInputDialog("Hidden threshold (px):", WireDisplayConfig.HiddenThreshold.ToString("0"));
            if (result != null && double.TryParse(result, out double v) && v >= 0)
            {
                WireDisplayConfig.HiddenThreshold = v;
                item.Text = $"Hidden threshold: {v:0} px";
                if (WireDisplayConfig.Enabled)
                    WireDisplayManager.ProcessCurrentDocument();
            }
        }

        /// <summary>
        /// Builds a small modal prompt in code and returns the entered text on OK, or null on
        /// Cancel or when the window is closed. The caller parses and validates the text.
        /// </summary>
        private static string? ShowInputDialog(string prompt, string defaultValue)
        {
            using Form form = new Form();
            using Label label = new Label();
            using TextBox textBox = new TextBox();
            using Button okButton = new Button();
            using Button cancelButton = new Button();

            form.Text = "Wire Display";
            label.Text = prompt;
            textBox.Text = defaultValue;
            okButton.Text = "OK";
            cancelButton.Text = "Cancel";
            okButton.DialogResult = DialogResult.OK;
            cancelButton.DialogResult = DialogResult.Cancel;

            // Fixed pixel layout: label on top, text box below, and OK and Cancel side by side at
            // the bottom right within the 304 by 97 client area.
            label.SetBounds(9, 10, 280, 20);
            textBox.SetBounds(12, 32, 280, 20);
            okButton.SetBounds(134, 64, 75, 23);
            cancelButton.SetBounds(215, 64, 75, 23);

            form.ClientSize = new System.Drawing.Size(304, 97);
            form.Controls.AddRange(new Control[] { label, textBox, okButton, cancelButton });
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterParent;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            // Enter triggers OK and Escape triggers Cancel through these assignments, so the
            // prompt works from the keyboard alone.
            form.AcceptButton = okButton;
            form.CancelButton = cancelButton;

            // Selects the prefilled value so typing replaces it instead of appending to it.
            textBox.SelectAll();
            return form.ShowDialog() == DialogResult.OK ? textBox.Text : null;
        }

        /// <summary>
        /// Hosts a control inside a dropdown and claims every key and character, so arrow keys and
        /// digits reach the spinner instead of moving through the menu.
        /// </summary>
        private class SpinnerToolStripItem : ToolStripControlHost
        {
            public SpinnerToolStripItem(Control control) : base(control) { }
            /// <summary>
            /// Returning true for all keys stops the dropdown from treating Up and Down as menu
            /// navigation while the spinner has focus.
            /// </summary>
            protected override bool IsInputKey(Keys keyData) => true;
            protected override bool IsInputChar(char charCode) => true;
        }

        /// <summary>
        /// Saves the timeout and enables the manager for any positive value, or disables it for 0.
        /// </summary>
        private static void SetAntiFreezeTimeout(int seconds)
        {
            AntiFreezeConfig.TimeoutSeconds = seconds;
            if (seconds > 0)
                AntiFreezeManager.Enable();
            else
                AntiFreezeManager.Disable();
            // Writes back to the spinner only when its value differs. Calls that come from the
            // spinner's own ValueChanged find the same value, so no second ValueChanged event
            // fires and the handler does not loop.
            if (antiFreezeSpinner != null && antiFreezeSpinner.Value != seconds)
                antiFreezeSpinner.Value = seconds;
        }

        /// <summary>
        /// Saves the z-sort flag and enables or disables the manager to match the flipped check
        /// state.
        /// </summary>
        private static void GroupZSortToggleClick(object? sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem item)
            {
                GroupZSortConfig.Enabled = item.Checked;
                if (item.Checked)
                    GroupZSortManager.Enable();
                else
                    GroupZSortManager.Disable();
            }
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its own children, and the
        /// first match found is returned.
        /// </summary>
        private static T? FindControl<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T found)
                    return found;
                // Searches the child's subtree before moving on to the next sibling, so a match
                // nested deep in an earlier child wins over a later direct child.
                T? result = FindControl<T>(c);
                if (result != null)
                    return result;
            }
            // Null when no control of type T exists anywhere under parent; Build then returns
            // without adding a menu.
            return null;
        }
    }
}
