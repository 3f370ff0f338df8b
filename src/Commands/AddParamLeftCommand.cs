/*
 * Inserts a new parameter upstream of each selected parameter, or of every input of each selected
 * component, so the existing wires pass through it. Execute calls InsertParamOnInput for each
 * target and passes the new params to ParamLayoutHelper for placement. All add and wire actions
 * share one undo record, which is registered only when it holds at least one action.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.Commands
{
    public static class AddParamLeftCommand
    {
        /// <summary>
        /// Spacing used for params made on a component's inputs; the per-param offset below is
        /// negative, to the left of the target.
        /// </summary>
        private const float OffsetFromComponent = 40f;
        private const float OffsetFromParam = -60f;

        public static void Execute(GH_Document doc)
        {
            var selected = doc.SelectedObjects().ToList();
            if (selected.Count == 0) return;

            var selectedParams = selected.OfType<IGH_Param>().ToList();
            var selectedComponents = selected.OfType<IGH_Component>().ToList();

            var undoRecord = new GH_UndoRecord("Add param left");
            var newParams = new List<IGH_Param>();

            foreach (var target in selectedParams)
            {
                var newParam = InsertParamOnInput(target, undoRecord, doc);
                if (newParam != null)
                    newParams.Add(newParam);
            }

            // Only params made for directly selected params are offset here; component inputs are
            // placed separately for each component below.
            ParamLayoutHelper.OffsetParams(newParams, OffsetFromParam);

            foreach (var component in selectedComponents)
            {
                var newComponentParams = new List<IGH_Param>();

                foreach (var target in component.Params.Input)
                {
                    var newParam = InsertParamOnInput(target, undoRecord, doc);
                    if (newParam != null)
                        newComponentParams.Add(newParam);
                }

                ParamLayoutHelper.AlignParamsToComponent(component, newComponentParams, true, OffsetFromComponent);
            }

            if (undoRecord.ActionCount > 0)
                doc.UndoUtil.RecordEvent(undoRecord);
        }

        /// <summary>
        /// Moves every source of target onto a new param and makes that param target's only source.
        /// Example: target fed by A and B ends up as A, B → new → target, named after A's nickname,
        /// or A's Name if the nickname is blank. With no sources it copies target's own name and
        /// type.
        /// </summary>
        private static IGH_Param? InsertParamOnInput(IGH_Param target, GH_UndoRecord undoRecord, GH_Document doc)
        {
            var existingSources = target.Sources.ToList();

            string nickName;
            if (existingSources.Count > 0)
            {
                nickName = existingSources[0].NickName;
                if (string.IsNullOrEmpty(nickName))
                    nickName = existingSources[0].Name;
            }
            else
            {
                nickName = target.NickName;
                if (string.IsNullOrEmpty(nickName))
                    nickName = target.Name;
            }

            // The type is taken from the first source when there is one, so the new param matches
            // the data flowing in.
            var newParam = ParamTypeHelper.CreateMatchingParam(existingSources.Count > 0 ? existingSources[0] : target);
            newParam.IconDisplayMode = GH_IconDisplayMode.icon;
            undoRecord.AddAction(new GH_AddObjectAction(newParam));
            doc.AddObject(newParam, false, doc.ObjectCount + 1);

            var pivot = target.Attributes.Pivot;
            var left = target.Attributes.Bounds.Left;
            // Starts at target's left edge and at its vertical centre; the later layout call
            // shifts it from there.
            newParam.Attributes.Pivot = new PointF(left, pivot.Y);

            foreach (var source in existingSources)
            {
                // A wire action is recorded on target before each change so undo can restore its
                // original source list.
                undoRecord.AddAction(new GH_WireAction(target));
                target.RemoveSource(source);
                newParam.AddSource(source);
            }

            undoRecord.AddAction(new GH_WireAction(target));
            target.AddSource(newParam);

            newParam.NickName = nickName;

            // For a component input the top-level object is the component, so the new param copies
            // that component's hidden state; a standalone param copies its own.
            var hideable = (target.Attributes.GetTopLevel.DocObject as IGH_PreviewObject) ?? (target as IGH_PreviewObject);
            if (hideable != null && newParam is IGH_PreviewObject newHideable)
                newHideable.Hidden = hideable.Hidden;

            newParam.Attributes.ExpireLayout();
            newParam.Attributes.PerformLayout();
            newParam.ExpireSolution(false);
            // Selection moves to the new param, so the inserted params stay selected when the
            // command ends.
            newParam.Attributes.Selected = true;
            target.Attributes.Selected = false;

            return newParam;
        }
    }
}
