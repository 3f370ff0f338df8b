/*
 * Advances the data mapping of the selected component inputs and floating params, or of every such
 * param in the document when the selection yields none, through None, Flatten, Graft and back. All
 * targets get the same value under one undo record, then a single new solution runs and a banner
 * names the result.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.Commands
{
    public static class CycleDataMappingCommand
    {
        public static void Execute(GH_Document doc)
        {
            List<IGH_Param> targets = CollectTargetParams(doc);
            if (targets.Count == 0)
                return;

            // One value is computed for the whole set so every target ends in the same state.
            GH_DataMapping next = GetNextMapping(targets);

            var undo = new GH_UndoRecord("Cycle Data Mapping");
            foreach (IGH_Param param in targets)
            {
                // The action captures each param before its mapping changes, so undo restores the
                // previous value per param.
                undo.AddAction(new GH_GenericObjectAction(param));
                param.DataMapping = next;
                // Each param is only expired here; the single NewSolution below recomputes them
                // together.
                param.ExpireSolution(false);
            }

            if (undo.ActionCount > 0)
                doc.UndoUtil.RecordEvent(undo);

            doc.NewSolution(false);
            CanvasBanner.ShowInfo("Data Mapping: " + MappingLabel(next));
        }

        /// <summary>
        /// The default arm covers None and any other mapping value.
        /// </summary>
        private static string MappingLabel(GH_DataMapping mapping) => mapping switch
        {
            GH_DataMapping.Flatten => "Flatten",
            GH_DataMapping.Graft   => "Graft",
            _                      => "None",
        };

        /// <summary>
        /// With two params at None and Flatten, no "all" check holds, so both are reset to None and
        /// the next call moves them to Flatten.
        /// </summary>
        private static GH_DataMapping GetNextMapping(List<IGH_Param> targets)
        {
            bool allNone    = targets.All(p => p.DataMapping == GH_DataMapping.None);
            bool allFlatten = targets.All(p => p.DataMapping == GH_DataMapping.Flatten);
            bool allGraft   = targets.All(p => p.DataMapping == GH_DataMapping.Graft);

            if (allNone)    return GH_DataMapping.Flatten;
            if (allFlatten) return GH_DataMapping.Graft;
            if (allGraft)   return GH_DataMapping.None;

            // Mixed state — start the cycle fresh.
            return GH_DataMapping.None;
        }

        private static List<IGH_Param> CollectTargetParams(GH_Document doc)
        {
            var selected = doc.SelectedObjects();
            var result = new List<IGH_Param>();

            // Only component inputs are gathered, never outputs; floating params are taken whether
            // they act as inputs or not.
            var selectedComponents = selected.OfType<IGH_Component>().ToList();
            var selectedInputParams = selected
                .OfType<IGH_Param>()
                .Where(p => p.Kind == GH_ParamKind.floating)
                .ToList();

            foreach (IGH_Component component in selectedComponents)
            {
                result.AddRange(component.Params.Input);
            }

            result.AddRange(selectedInputParams);

            // Distinct removes a param that was gathered twice.
            if (result.Count > 0)
                return result.Distinct().ToList();

            // Falls back to the whole document whenever the selection holds no components or
            // floating params, even if other objects are selected.
            foreach (IGH_Component component in doc.Objects.OfType<IGH_Component>())
            {
                result.AddRange(component.Params.Input);
            }

            foreach (IGH_Param param in doc.Objects.OfType<IGH_Param>().Where(p => p.Kind == GH_ParamKind.floating))
            {
                result.Add(param);
            }

            return result.Distinct().ToList();
        }
    }
}
