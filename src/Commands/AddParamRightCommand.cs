/*
 * Inserts a new parameter downstream of each selected parameter, or of every output of each
 * selected component, so it sits between the target and all of the target's recipients. Execute
 * calls InsertParamOnOutput for each target and passes the results to ParamLayoutHelper, using a
 * positive offset to the right. All changes share one undo record, which is registered only when
 * it holds at least one action.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.Commands
{
    public static class AddParamRightCommand
    {
        private const float OffsetFromComponent = 40f;
        private const float OffsetFromParam = 60f;

        public static void Execute(GH_Document doc)
        {
            var selected = doc.SelectedObjects().ToList();
            if (selected.Count == 0) return;

            var selectedParams = selected.OfType<IGH_Param>().ToList();
            var selectedComponents = selected.OfType<IGH_Component>().ToList();

            var undoRecord = new GH_UndoRecord("Add param right");
            var newParams = new List<IGH_Param>();

            foreach (var target in selectedParams)
            {
                var newParam = InsertParamOnOutput(target, undoRecord, doc);
                if (newParam != null)
                    newParams.Add(newParam);
            }

            ParamLayoutHelper.OffsetParams(newParams, OffsetFromParam);

            foreach (var component in selectedComponents)
            {
                var newComponentParams = new List<IGH_Param>();

                foreach (var target in component.Params.Output)
                {
                    var newParam = InsertParamOnOutput(target, undoRecord, doc);
                    if (newParam != null)
                        newComponentParams.Add(newParam);
                }

                ParamLayoutHelper.AlignParamsToComponent(component, newComponentParams, false, OffsetFromComponent);
            }

            if (undoRecord.ActionCount > 0)
                doc.UndoUtil.RecordEvent(undoRecord);
        }

        /// <summary>
        /// Creates a param of target's type named after target (its Name if the nickname is blank),
        /// wires target into it, then repoints every recipient of target to the new param.
        /// </summary>
        private static IGH_Param? InsertParamOnOutput(IGH_Param target, GH_UndoRecord undoRecord, GH_Document doc)
        {
            // The recipients are copied first, because the loop below changes the wires the live
            // collection reflects.
            var recipients = target.Recipients.ToList();

            var nickName = target.NickName;
            if (string.IsNullOrEmpty(nickName))
                nickName = target.Name;

            var newParam = ParamTypeHelper.CreateMatchingParam(target);
            newParam.IconDisplayMode = GH_IconDisplayMode.icon;
            undoRecord.AddAction(new GH_AddObjectAction(newParam));
            doc.AddObject(newParam, false, doc.ObjectCount + 1);

            var pivot = target.Attributes.Pivot;
            var right = target.Attributes.Bounds.Right;
            newParam.Attributes.Pivot = new PointF(right, pivot.Y);

            // The wire action is recorded on the new param before its first source is added, so
            // undo can remove the wire.
            undoRecord.AddAction(new GH_WireAction(newParam));
            newParam.AddSource(target);

            foreach (var recipient in recipients)
            {
                // Keeps the recipient's input order. Example: sources [X, target, Y] give index 1;
                // after removal [X, Y], inserting at 1 restores [X, new, Y].
                int index = recipient.Sources.IndexOf(target);
                undoRecord.AddAction(new GH_WireAction(recipient));
                recipient.RemoveSource(target);
                recipient.AddSource(newParam, index);
            }

            newParam.NickName = nickName;
            // The new param takes the hidden state of target's top-level owner, or of target
            // itself when there is no preview owner.
            var hideable = (target.Attributes.GetTopLevel.DocObject as IGH_PreviewObject) ?? (target as IGH_PreviewObject);
            if (hideable != null && newParam is IGH_PreviewObject newHideable)
                newHideable.Hidden = hideable.Hidden;

            newParam.Attributes.ExpireLayout();
            newParam.Attributes.PerformLayout();
            newParam.ExpireSolution(false);
            newParam.Attributes.Selected = true;
            target.Attributes.Selected = false;

            return newParam;
        }
    }
}
