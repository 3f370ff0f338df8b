/*
 * Wraps the current selection in a new group whose name and colour come from the given preset
 * slot, records one undo step for adding it, inserts it into the document and redraws the canvas.
 * A null document or empty selection does nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.Commands
{
    public static class CreateGroupCommand
    {
        public static void Execute(GH_Document doc, int slot)
        {
            if (doc == null)
                return;

            var selected = doc.SelectedObjects();
            if (selected == null || selected.Count == 0)
                return;

            // Instance ids are gathered first because a group stores members by id.
            var selectedIds = new List<Guid>();
            foreach (var obj in selected)
            {
                selectedIds.Add(obj.InstanceGuid);
            }

            Color color = GroupPresetConfig.GetColor(slot);
            string name = GroupPresetConfig.GetName(slot);

            var group = new GH_Group();
            // Attributes are created before adding the group to the document so it has a layout to
            // draw.
            group.CreateAttributes();
            group.NickName = name;
            group.Colour = color;

            foreach (Guid id in selectedIds)
            {
                group.AddObject(id);
            }

            var record = new GH_UndoRecord("Create Quick Group");
            record.AddAction(new GH_AddObjectAction(group));

            doc.UndoUtil.RecordEvent(record);
            doc.AddObject(group, false, int.MaxValue);

            Instances.ActiveCanvas?.Refresh();
        }
    }
}
