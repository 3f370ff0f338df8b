using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.Commands
{
    /// <summary>
    /// Removes selected parameters and connects wires from their sources to its recipients.
    /// </summary>
    public static class RemoveParamCommand
    {
        public static void Execute(GH_Document doc)
        {
            // Snapshot the selection so removing objects below does not alter the sequence being
            // iterated.
            var selected = doc.SelectedObjects().ToList();
            if (selected.Count == 0)
                return;

            var undoRecord = new GH_UndoRecord("Remove selected parameters");

            foreach (var obj in selected)
            {
                // Only floating params that both receive and feed data can be bridged; anything
                // else is left untouched.
                if (obj is not IGH_Param singleParam || !IsSpliceableParam(singleParam))
                    continue;

                SpliceOut(singleParam, doc, undoRecord);
            }

            // An empty record is not pushed, so a run that changes nothing leaves no undo entry.
            if (undoRecord.ActionCount > 0)
                doc.UndoUtil.RecordEvent(undoRecord);
        }

        private static bool IsSpliceableParam(IGH_Param param)
        {
            // Must be a floating param with at least 1 source and at least 1 recipient.
            if (param.Kind != GH_ParamKind.floating) return false;
            if (param.Sources.Count == 0 || param.Recipients.Count == 0) return false;
            return true;
        }

        private static void SpliceOut(
            IGH_Param param,
            GH_Document doc,
            GH_UndoRecord undoRecord)
        {
            // Copied to lists because rewiring and removal change these collections during the
            // loops.
            var sources     = param.Sources.ToList();
            var recipients  = param.Recipients.ToList();

            foreach (var recipient in recipients)
            {
                // The wire state is captured before any change so undo restores the recipient's
                // exact source order.
                undoRecord.AddAction(new GH_WireAction(recipient));

                // Capture index before removing so we can keep the original ordering.
                int insertIndex = recipient.Sources.IndexOf(param);

                // Wire each of the param's sources directly into the recipient, in their order.
                foreach (var source in sources)
                    recipient.AddSource(source, insertIndex++);

                // Remove the param from this recipient's source list.
                recipient.RemoveSource(param);
            }

            undoRecord.AddAction(new GH_RemoveObjectAction(param));
            // With several sources, all take the param's old place in order; e.g. sources A,B at
            // index 1 give X,A,B instead of X,P.
            doc.RemoveObject(param, false);
        }
    }
}
