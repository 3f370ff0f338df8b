using System;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Grasshopper.Kernel.Special;

namespace Bedrock.Commands
{
    /// <summary>
    /// Swaps any IGH_Param on the canvas to a different param type in-place,
    /// preserving the pivot, nickname, wire connections, access, and param settings.
    ///
    /// Called by <see cref="ChangeParamTypePatch"/> when the user picks a replacement type
    /// from the right-click submenu.
    /// </summary>
    internal static class ChangeParamTypeCommand
    {
        /// <summary>
        /// Schedules a solution-time swap of <paramref name="oldParam"/> for a new instance of the param
        /// identified by <paramref name="newTypeGuid"/>.
        /// </summary>
        public static void Execute(IGH_Param oldParam, Guid newTypeGuid)
        {
            GH_Document doc = oldParam.OnPingDocument();
            if (doc is null) return;

            // Deferred through ScheduleSolution so the swap runs after the current solution
            // finishes, not while the document may be solving or the context menu is still open.
            doc.ScheduleSolution(1, d => Swap(d, oldParam, newTypeGuid));
        }

        private static void Swap(GH_Document doc, IGH_Param oldParam, Guid newTypeGuid)
        {
            // EmitObject may return null or a non-param object; either way nothing is added,
            // recorded or removed.
            if (Instances.ComponentServer.EmitObject(newTypeGuid) is not IGH_Param newParam) return;

            GH_UndoRecord undo = new GH_UndoRecord("Change Param Type");
            undo.AddAction(new GH_AddObjectAction(newParam));

            // The new param is added before any wiring so it belongs to the document when sources
            // and recipients are attached.
            doc.AddObject(newParam, false, doc.ObjectCount + 1);
            newParam.Attributes.Pivot = oldParam.Attributes.Pivot;
            newParam.NickName = oldParam.NickName;
            newParam.IconDisplayMode = oldParam.IconDisplayMode;
            newParam.WireDisplay = oldParam.WireDisplay;
            newParam.Locked = oldParam.Locked;
            newParam.DataMapping = oldParam.DataMapping;
            newParam.Simplify = oldParam.Simplify;
            newParam.Reverse = oldParam.Reverse;

            // Access is copied last among the settings because the setter may throw for the new
            // type; the new param then keeps its default access.
            try { newParam.Access = oldParam.Access; }
            catch { /* some params don't support every access mode */ }

            // Rewire upstream sources
            foreach (IGH_Param source in oldParam.Sources.ToList())
            {
                // Sources are iterated from a copy, so the index taken from the live list keeps
                // the original wire order on the new param.
                int idx = oldParam.Sources.IndexOf(source);
                undo.AddAction(new GH_WireAction(newParam));
                newParam.AddSource(source, idx);
            }

            // Rewire downstream recipients
            foreach (IGH_Param recipient in oldParam.Recipients.ToList())
            {
                // The position of the old param among the recipient's sources is taken before
                // removal so the new param slots into the same input order.
                int idx = recipient.Sources.IndexOf(oldParam);
                // The wire action snapshots the recipient before its sources change, so undo
                // restores the original wiring.
                undo.AddAction(new GH_WireAction(recipient));
                recipient.RemoveSource(oldParam);
                recipient.AddSource(newParam, idx);
            }

            // The old param is removed only after every wire is moved; removing it first would
            // drop its connections before they were copied.
            undo.AddAction(new GH_RemoveObjectAction(oldParam));
            doc.RemoveObject(oldParam, false);

            newParam.Attributes.ExpireLayout();
            newParam.Attributes.PerformLayout();
            newParam.ExpirePreview(true);
            // The whole swap becomes one undo event, covering the add, every rewire and the
            // removal.
            doc.UndoUtil.RecordEvent(undo);
            doc.NewSolution(true);

            Instances.ActiveCanvas?.Refresh();
        }
    }
}
