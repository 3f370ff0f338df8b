/*
 * Switches the wire display of chosen params as one undoable step. CollectTargetParams picks the
 * params, GetState reports their shared mode, and Execute applies the next mode from GetNextMode,
 * records undo actions and redraws.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.Commands
{
    /// <summary>
    /// Cycles the wire display of selected params through Default → Faint → Hidden.
    /// If selection is empty, applies to all params on canvas.
    /// </summary>
    public static class ToggleWireDisplayCommand
    {
        /// <summary>Returns the current wire display state label for the given document selection.</summary>
        public static string GetState(GH_Document doc)
        {
            // When every target shares one mode its name is returned; any mix, for example one
            // faint and one hidden, gives "Mixed". With no targets the label is "Default".
            var targets = CollectTargetParams(doc);
            if (targets.Count == 0) return "Default";

            bool allDefault = targets.All(p => p.WireDisplay == GH_ParamWireDisplay.@default);
            bool allFaint = targets.All(p => p.WireDisplay == GH_ParamWireDisplay.faint);
            bool allHidden = targets.All(p => p.WireDisplay == GH_ParamWireDisplay.hidden);

            if (allDefault) return "Default";
            if (allFaint) return "Faint";
            if (allHidden) return "Hidden";
            return "Mixed";
        }

        public static void Execute(GH_Document doc)
        {
            var targets = CollectTargetParams(doc);
            if (targets.Count == 0) return;

            // Determine next mode: if all are default → faint; if all faint → hidden; else → default
            var nextMode = GetNextMode(targets);

            var record = new GH_UndoRecord("Toggle Wire Display");
            foreach (var p in targets)
            {
                // Each action captures the param's state before the change, so undo restores every
                // param's own mode, even when they started mixed.
                record.AddAction(new GH_GenericObjectAction(p));
                p.WireDisplay = nextMode;
                p.Attributes.ExpireLayout();
            }

            if (record.ActionCount > 0)
                doc.UndoUtil.RecordEvent(record);

            // Clearing cached attributes and refreshing the active canvas, when there is one,
            // makes the wires redraw in the new mode.
            doc.DestroyAttributeCache();
            Grasshopper.Instances.ActiveCanvas?.Refresh();

            CanvasBanner.ShowInfo("Wire Display: " + ModeLabel(nextMode));
        }

        private static string ModeLabel(GH_ParamWireDisplay mode) => mode switch
        {
            GH_ParamWireDisplay.faint => "Faint",
            GH_ParamWireDisplay.hidden => "Hidden",
            _ => "Default"
        };

        /// <summary>
        /// All hidden or any mix falls back to default, so two params, one faint and one default,
        /// both become default on this call.
        /// </summary>
        private static GH_ParamWireDisplay GetNextMode(List<IGH_Param> targets)
        {
            bool allDefault = targets.All(p => p.WireDisplay == GH_ParamWireDisplay.@default);
            bool allFaint = targets.All(p => p.WireDisplay == GH_ParamWireDisplay.faint);
            bool allHidden = targets.All(p => p.WireDisplay == GH_ParamWireDisplay.hidden);

            if (allDefault) return GH_ParamWireDisplay.faint;
            if (allFaint) return GH_ParamWireDisplay.hidden;
            return GH_ParamWireDisplay.@default;
        }

        /// <summary>
        /// Takes every input and output of selected components plus selected floating params; a
        /// param owned by a component counts only through its selected component. If this yields
        /// nothing, including a selection with no components or floating params, the whole document
        /// is used. Distinct drops duplicates.
        /// </summary>
        private static List<IGH_Param> CollectTargetParams(GH_Document doc)
        {
            var selected = doc.SelectedObjects();

            // Collect from selected components (their params) and selected orphan params
            var results = new List<IGH_Param>();

            var selComponents = selected.OfType<IGH_Component>().ToList();
            var selParams = selected.OfType<IGH_Param>().Where(p => p.Kind == GH_ParamKind.floating).ToList();

            foreach (var comp in selComponents)
            {
                results.AddRange(comp.Params.Input);
                results.AddRange(comp.Params.Output);
            }

            results.AddRange(selParams);

            // If nothing selected, use whole canvas
            if (results.Count == 0)
            {
                foreach (var comp in doc.Objects.OfType<IGH_Component>())
                {
                    results.AddRange(comp.Params.Input);
                    results.AddRange(comp.Params.Output);
                }
                foreach (var p in doc.Objects.OfType<IGH_Param>().Where(p => p.Kind == GH_ParamKind.floating))
                    results.Add(p);
            }

            return results.Distinct().ToList();
        }
    }
}
