/*
 * Copies, for each selected parameter with at least one source, its first source's nickname onto
 * the parameter, collecting every rename into one undo record. The record is registered and the
 * canvas redrawn only when something was renamed, so an empty or unsuitable selection leaves the
 * undo history unchanged.
 */
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using System.Windows.Forms;

namespace Bedrock.Commands
{
    /// <summary>
    /// Renames selected params using the nickname of their first source.
    /// </summary>
    public static class RenameFromSourceCommand
    {
        public static void Execute(GH_Document doc)
        {
            var selected = doc.SelectedObjects().ToList();
            if (selected.Count == 0)
                return;

            var undoRecord = new GH_UndoRecord("Rename from source");

            foreach (var obj in selected)
            {
                if (obj is not IGH_Param param || param.Sources.Count == 0)
                    continue;

                // Only the first source counts: with sources A and B wired in, the param takes A's
                // nickname and B is ignored.
                string newName = param.Sources[0].NickName;

                undoRecord.AddAction(new NameUndoAction(
                    obj,
                    obj.NickName,
                    newName));

                obj.NickName = newName;
                obj.Attributes.ExpireLayout();
            }

            if (undoRecord.ActionCount > 0)
            {
                doc.UndoUtil.RecordEvent(undoRecord);
                Instances.ActiveCanvas?.Refresh();
            }
        }
    }
}
