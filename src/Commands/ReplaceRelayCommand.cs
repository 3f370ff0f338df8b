/*
 * Swaps each relay for a new parameter whose type is chosen from the relay's first source. It
 * works on the selected relays or, when none are selected, on every relay in the document. Each
 * new param is added at the relay's pivot, fed by all of the relay's sources, put into the relay's
 * slot in each recipient's source list and named after the first source, and then the relay is
 * removed. All steps go into one undo record, and a new solution is started at the end.
 */
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;

namespace Bedrock.Commands
{
    /// <summary>
    /// Replaces selected Relay objects (or all Relays when none are selected)
    /// with a typed match to the Relay source.
    /// </summary>
    public static class ReplaceRelayCommand
    {
        public static void Execute(GH_Document doc)
        {
            var relays = doc.SelectedObjects().OfType<GH_Relay>().ToList();
            if (relays.Count == 0)
                relays = doc.Objects.OfType<GH_Relay>().ToList();
            if (relays.Count == 0) return;

            var undoRecord = new GH_UndoRecord("Replace Relay → Param");

            foreach (var relay in relays)
            {
                IGH_Param newParam = CreateMatchingParam(relay);

                undoRecord.AddAction(new GH_AddObjectAction(newParam));
                doc.AddObject(newParam, false, doc.ObjectCount + 1);

                var relayPivot = relay.Attributes.Pivot;
                newParam.Attributes.Pivot = new PointF(relayPivot.X, relayPivot.Y);
                newParam.IconDisplayMode = GH_IconDisplayMode.name;

                var sources    = relay.Sources.ToList();
                var recipients = relay.Recipients.ToList();

                if (sources.Count > 0)
                {
                    // The name falls back to the source's full Name when its nickname is null or
                    // empty; a relay with no sources keeps its own nickname instead.
                    string name = sources[0].NickName;
                    if (string.IsNullOrEmpty(name))
                        name = sources[0].Name;
                    newParam.NickName = name;
                }
                else
                {
                    newParam.NickName = relay.NickName;
                }

                foreach (var src in sources)
                {
                    undoRecord.AddAction(new GH_WireAction(newParam));
                    newParam.AddSource(src);
                }

                foreach (var recipient in recipients)
                {
                    // The recipient's wires are captured before the relay link is swapped for the
                    // new param, which takes the relay's place among the recipient's sources.
                    undoRecord.AddAction(new GH_WireAction(recipient));
                    recipient.AddSource(newParam, recipient.Sources.IndexOf(relay));
                    recipient.RemoveSource(relay);
                }

                undoRecord.AddAction(new GH_RemoveObjectAction(relay));
                doc.RemoveObject(relay, false);

                // The lock state carries over from the relay; the relay object is still read here
                // although it has already left the document.
                newParam.Locked = relay.Locked;
                newParam.Attributes.ExpireLayout();
                newParam.Attributes.PerformLayout();
                newParam.ExpirePreview(true);
            }

            if (undoRecord.ActionCount > 0)
                doc.UndoUtil.RecordEvent(undoRecord);

            doc.NewSolution(true);
            Instances.ActiveCanvas?.Refresh();
        }

        private static IGH_Param CreateMatchingParam(GH_Relay relay)
        {
            // Without a source there is no type to match, so a generic-object param is used.
            if (relay.Sources.Count == 0)
                return new Param_GenericObject();

            return ParamTypeHelper.CreateMatchingParam(relay.Sources[0]);
        }
    }
}
