/*
 * Shows, in a resizable window, the objects of one Grasshopper document that FindUnloaded reports,
 * and lets the user jump to or remove the selected one. RefreshList rebuilds the rows and the
 * private _unloaded list together, and each row keeps its object in Tag. The handlers read the
 * object back from the selected row's Tag and pass it to UnloadedComponentsCommand. The document
 * is fixed at construction, so jumping does nothing while another document is active on the
 * canvas.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Grasshopper.Kernel.Special;

namespace Bedrock.UnloadedComponents;

/// <summary>
/// Modeless dialog that lists all unloaded (placeholder) components in the
/// active document.  Offers a double-click jump-to, a Jump To button, a
/// Remove button, and a Refresh button.
/// </summary>
internal sealed class UnloadedComponentsForm : Form
{
    private readonly GH_Document _doc;
    private readonly ListView _listView;
    /// <summary>
    /// Mirrors the rows of _listView; RefreshList replaces it and OnRemoveClick removes from both,
    /// so the count in the title stays in step with the rows.
    /// </summary>
    private List<IGH_DocumentObject> _unloaded;

    public UnloadedComponentsForm(GH_Document doc)
    {
        _doc = doc;

        Text = "Unloaded Components";
        Size = new Size(500, 400);
        MinimumSize = new Size(400, 250);
        StartPosition = FormStartPosition.CenterParent;
        FormBorderStyle = FormBorderStyle.Sizable;
        ShowIcon = false;
        ShowInTaskbar = false;

        // ----- List -----
        _listView = new ListView
        {
            View = System.Windows.Forms.View.Details,
            FullRowSelect = true,
            GridLines = true,
            Dock = DockStyle.Fill,
            MultiSelect = false,
        };
        _listView.Columns.Add("Name", 200);
        _listView.Columns.Add("Type", 160);
        _listView.Columns.Add("GUID", 100);

        // ----- Button bar -----
        var buttonPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            FlowDirection = FlowDirection.RightToLeft,
            Height = 36,
            Padding = new Padding(4),
        };

        var btnRemove = new Button { Text = "Remove", Width = 80, Height = 26 };
        btnRemove.Click += OnRemoveClick;

        var btnJump = new Button { Text = "Jump To", Width = 80, Height = 26 };
        btnJump.Click += OnJumpClick;

        var btnRefresh = new Button { Text = "Refresh", Width = 80, Height = 26 };
        btnRefresh.Click += (s, e) => RefreshList();

        buttonPanel.Controls.Add(btnRemove);
        buttonPanel.Controls.Add(btnJump);
        buttonPanel.Controls.Add(btnRefresh);

        Controls.Add(_listView);
        Controls.Add(buttonPanel);

        // ----- Events -----
        _listView.DoubleClick += OnJumpClick;   // double-click = jump

        // Filling the list here means the dialog opens already populated, with the count in its
        // title.
        RefreshList();
    }

    // ------------------------------------------------------------------ //
    //  Refresh
    // ------------------------------------------------------------------ //

    private void RefreshList()
    {
        _listView.Items.Clear();
        _unloaded = UnloadedComponentsCommand.FindUnloaded(_doc);

        foreach (var obj in _unloaded)
        {
            // A blank nickname falls back to Name, and a null Name falls back to a fixed text.
            var name = string.IsNullOrEmpty(obj.NickName) ? obj.Name ?? "(unknown)" : obj.NickName;
            var type = obj.GetType().Name;
            // Only the first eight characters of the component type GUID are shown, which in the
            // standard hyphenated format is its first hex group, followed by an ellipsis.
            var guid = obj.ComponentGuid.ToString().Substring(0, 8) + "…";

            var item = new ListViewItem(new[] { name, type, guid })
            {
                Tag = obj,
            };
            _listView.Items.Add(item);
        }

        Text = $"Unloaded Components ({_unloaded.Count})";
    }

    // ------------------------------------------------------------------ //
    //  Button handlers  (delegate to process commands)
    // ------------------------------------------------------------------ //

    private void OnJumpClick(object sender, EventArgs e)
    {
        if (_listView.SelectedItems.Count == 0) return;
        // Tag holds the document object set in RefreshList; a row with any other Tag leaves the
        // handler doing nothing.
        if (_listView.SelectedItems[0].Tag is not IGH_DocumentObject obj) return;

        UnloadedComponentsCommand.JumpTo(obj);
    }

    private void OnRemoveClick(object sender, EventArgs e)
    {
        if (_listView.SelectedItems.Count == 0) return;
        var item = _listView.SelectedItems[0];
        if (item.Tag is not IGH_DocumentObject obj) return;

        UnloadedComponentsCommand.Remove(_doc, obj);
        // The row and the list entry are dropped directly, without rescanning the document. A new
        // solution with all objects expired then makes the remaining objects recompute without the
        // removed wires.
        _listView.Items.Remove(item);
        _unloaded.Remove(obj);
        _doc.NewSolution(true);
        Text = $"Unloaded Components ({_unloaded.Count})";
    }
}
