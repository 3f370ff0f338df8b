/*
 * For every selected component, replaces each input that has more than one incoming wire with a
 * new merge component placed to its left. The old sources are wired into the merge's inputs, one
 * per source, and the merge's single output becomes that input's only source. CreateMerge builds
 * the merge, adding inputs when it is variable-arity. Execute rewires, positions and stacks each
 * merge, and collects the wire changes and object additions into one undo record. The record is
 * registered, and a new solution started, only if at least one merge was made.
 */
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.Commands
{
    public static class MergeInputsCommand
    {
        /// <summary>
        /// Component id passed to EmitObjectProxy when the name lookup in CreateMerge finds
        /// nothing.
        /// </summary>
        private static readonly System.Guid MergeGuid = new System.Guid("d1a28e95-cf96-4936-bf34-a61f6b1db097");

        public static void Execute(GH_Document doc)
        {
            var comps = doc.SelectedObjects().OfType<IGH_Component>().ToList();
            if (comps.Count == 0) return;

            var record = new GH_UndoRecord("Merge Inputs");
            var merged = false;

            foreach (var comp in comps)
            {
                // Vertical offset for the next merge. It resets for each component, so merges
                // stack only among those made for the same component.
                var stackOffset = 0f;
                foreach (var param in comp.Params.Input)
                {
                    // Inputs with zero or one source need no merge.
                    if (param.SourceCount <= 1) continue;

                    var merge = CreateMerge(param.SourceCount);
                    // When no suitable merge can be built, the input is skipped and keeps its
                    // existing wires.
                    if (merge == null) continue;

                    doc.AddObject(merge, false);

                    // rewire: from param's sources to merge inputs
                    for (var i = 0; i < param.SourceCount; i++)
                    {
                        // Source i goes to merge input i. That input exists because CreateMerge
                        // returns null for a component with fewer inputs than SourceCount.
                        var source = param.Sources[i];
                        merge.Params.Input[i].AddSource(source);
                    }

                    // position: to the left of the param, stacked
                    var mergeBounds = merge.Attributes.Bounds;
                    // The merge's pivot is set a bounds-width plus 10 left of the input's pivot.
                    // Its Y is the component's pivot raised by the merge's height and lowered by
                    // the running stack offset.
                    var paramPivot = param.Attributes.Pivot;
                    merge.Attributes.Pivot = new System.Drawing.PointF(
                        paramPivot.X - mergeBounds.Width - 10,
                        comp.Attributes.Pivot.Y + stackOffset - mergeBounds.Height);

                    // rewire: merge output to param
                    record.AddAction(new GH_WireAction(param));
                    // The wire action is built before the sources are removed, so it is
                    // constructed from the input's original wiring.
                    param.RemoveAllSources();
                    param.AddSource(merge.Params.Output[0]);
                    record.AddAction(new GH_AddObjectAction(merge));

                    // Example: a merge 40 high with 3 inputs adds 40 + 36 = 76, so the next merge
                    // on this component sits 76 lower.
                    stackOffset += merge.Attributes.Bounds.Height + 12 * merge.Params.Input.Count;
                    merged = true;
                }
            }

            if (merged)
            {
                // One record holds every merge, so a single undo reverts the whole command.
                doc.UndoUtil.RecordEvent(record);
                doc.NewSolution(false);
            }
        }

        /// <summary>
        /// Looks the merge component up by name, then by the fixed id. Returns null if neither
        /// resolves, if the instance is not a component, or if it still has fewer inputs than
        /// inputCount.
        /// </summary>
        private static IGH_Component? CreateMerge(int inputCount)
        {
            var proxy = Grasshopper.Instances.ComponentServer.FindObjectByName(
                "Merge", true, true);
            if (proxy == null)
                proxy = Grasshopper.Instances.ComponentServer.EmitObjectProxy(MergeGuid);
            if (proxy == null) return null;

            var instance = proxy.CreateInstance();
            if (instance is not IGH_Component comp) return null;

            // Attributes must exist before Execute reads Bounds and sets Pivot.
            comp.CreateAttributes();

            // Merge is variable-arity; add one input per source
            if (comp is IGH_VariableParameterComponent variable)
            {
                // Example: with inputCount 5 and a merge that starts with 2 inputs, the loop
                // registers 3 more, each created at the current end index.
                while (comp.Params.Input.Count < inputCount)
                {
                    var p = variable.CreateParameter(GH_ParameterSide.Input, comp.Params.Input.Count);
                    comp.Params.RegisterInputParam(p);
                }
                // After the inputs are registered, the component is notified and runs its own
                // maintenance over the new set of inputs.
                comp.Params.OnParametersChanged();
                variable.VariableParameterMaintenance();
            }

            // A component with fixed inputs found by the name lookup cannot take every wire.
            if (comp.Params.Input.Count < inputCount) return null;

            // Expired so the merge computes on the next solution.
            comp.ExpireSolution(false);
            return comp;
        }
    }
}
