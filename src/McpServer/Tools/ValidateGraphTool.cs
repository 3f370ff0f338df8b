/*
 * Checks the active Grasshopper document without changing it and returns one JSON result. Execute
 * resolves which checks were asked for and splits the document's objects into components and
 * standalone parameters, meaning those not owned by a component. It runs each selected check, and
 * every check returns a list of entries. The summary step then counts those lists, so each result
 * key must hold a List<object>. Cycle detection runs Tarjan's algorithm on component-to-component
 * wires. The type, data-access and runtime checks read each wire's parameter types, the last
 * solution's volatile data and the runtime messages, so their results depend on the most recent
 * solve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace Bedrock.McpServer.Tools
{
    /// <summary>
    /// Runs validation checks on the active Grasshopper graph: dependency cycles,
    /// orphaned components (no connections), type mismatches, and runtime messages
    /// (errors and warnings from the last solution). Supports intelligent error/warning
    /// separation — type conversions that Grasshopper can auto-convert are warnings, not errors.
    /// </summary>
    internal class ValidateGraphTool : McpToolBase<ValidateGraphInput>
    {
        public override string Name => "validate_graph";

        public override string Description =>
            "Validates the current Grasshopper graph without modifying it. " +
            "Reports dependency cycles, orphaned components (no connections), wire type mismatches, " +
            "data access mismatches, and component runtime errors/warnings. " +
            "Separates real errors (cycles, incompatible types, runtime failures) from warnings " +
            "(auto-convertible type mismatches, orphans, data access concerns). " +
            "**Call after any batch of edits** (edit_graph + connect_parameters) to catch wiring " +
            "errors early. Checks can be run selectively: {\"checks\":[\"cycles\",\"types\",\"runtime\",\"dataAccess\"]}. " +
            "If omitted, all checks run (cycles, orphans, types, runtime, dataAccess).";

        public override McpInputSchema InputSchema => new McpInputSchema
        {
            Properties =
            {
                ["checks"] = new McpPropertySchema
                {
                    Type = "array",
                    Description = "Optional list of checks to run. If omitted all checks run. Values: 'cycles', 'orphans', 'types', 'runtime', 'dataAccess'",
                    Items = new McpPropertySchema { Type = "string" }
                },
            }
        };

        protected override McpToolCallResult Execute(ValidateGraphInput input)
        {
            var doc = Grasshopper.Instances.ActiveCanvas?.Document;
            if (doc == null)
                return McpToolHelper.Error("No active Grasshopper document");

            // All checks run by default, and only a non-empty set of names switches to selective
            // mode. A list holding only nulls therefore still runs everything.
            var allChecks = true;
            var checkSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (input.Checks != null && input.Checks.Count > 0)
            {
                foreach (var c in input.Checks)
                    if (c != null) checkSet.Add(c);
                // Check names are matched case-insensitively, and unrecognized names select no
                // check.
                if (checkSet.Count > 0)
                    allChecks = false;
            }

            var doCycles = allChecks || checkSet.Contains("cycles");
            var doOrphans = allChecks || checkSet.Contains("orphans");
            var doTypes = allChecks || checkSet.Contains("types");
            var doRuntime = allChecks || checkSet.Contains("runtime");

            var components = doc.Objects.OfType<IGH_Component>().ToList();
            // A parameter counts as standalone when its top-level owner is not a component, and
            // this includes a parameter whose attributes are null.
            var standaloneParams = doc.Objects.OfType<IGH_Param>()
                .Where(p => p.Attributes?.GetTopLevel?.DocObject is not IGH_Component).ToList();

            var results = new Dictionary<string, object>();

            if (doCycles)
                results["cycles"] = DetectCycles(components);

            if (doOrphans)
                results["orphans"] = FindOrphans(components, standaloneParams);

            if (doTypes)
            {
                var (typeErrors, typeWarnings) = FindTypeMismatchesSeparated(components, standaloneParams);
                results["typeErrors"] = typeErrors;
                results["typeWarnings"] = typeWarnings;
            }

            if (doRuntime)
                results["runtimeMessages"] = CollectRuntimeMessages(components, standaloneParams);

            if (allChecks || checkSet.Contains("dataAccess"))
                results["dataAccessWarnings"] = DetectDataAccessMismatches(components);

            // Each count comes from the list stored under its result key, and absent keys add
            // nothing. Cycles and typeErrors add to errors, while orphans, typeWarnings and
            // dataAccessWarnings add to warnings.
            var summary = new Dictionary<string, int>();
            int totalErrors = 0;
            int totalWarnings = 0;

            if (results.TryGetValue("cycles", out var cyc))
            {
                var count = ((List<object>)cyc).Count;
                summary["cycleCount"] = count;
                totalErrors += count;
            }
            if (results.TryGetValue("orphans", out var orp))
            {
                var count = ((List<object>)orp).Count;
                summary["orphanCount"] = count;
                totalWarnings += count;
            }
            if (results.TryGetValue("typeErrors", out var terr))
            {
                var count = ((List<object>)terr).Count;
                summary["typeErrorCount"] = count;
                totalErrors += count;
            }
            if (results.TryGetValue("typeWarnings", out var twrn))
            {
                var count = ((List<object>)twrn).Count;
                summary["typeWarningCount"] = count;
                totalWarnings += count;
            }
            if (results.TryGetValue("runtimeMessages", out var rt))
            {
                var msgs = (List<object>)rt;
                // Runtime messages are split by their "level" value: entries marked "error" are
                // errors and all others are warnings. For example, 3 messages with 1 error give
                // runtimeErrorCount 1 and runtimeWarningCount 2.
                var errCount = msgs.Count(m => m is Dictionary<string, object> md && md.TryGetValue("level", out var lvl) && "error".Equals(lvl?.ToString()));
                var warnCount = msgs.Count - errCount;
                summary["runtimeErrorCount"] = errCount;
                summary["runtimeWarningCount"] = warnCount;
                totalErrors += errCount;
                totalWarnings += warnCount;
            }
            if (results.TryGetValue("dataAccessWarnings", out var dw))
            {
                var count = ((List<object>)dw).Count;
                summary["dataAccessWarningCount"] = count;
                totalWarnings += count;
            }

            summary["totalErrors"] = totalErrors;
            summary["totalWarnings"] = totalWarnings;
            results["summary"] = summary;

            // The advice text is chosen by the totals: nothing found, only warnings, or at least
            // one error.
            if (totalErrors == 0 && totalWarnings == 0)
                results["nextSteps"] = "Graph is healthy. Use layout_graph to clean up positioning if needed.";
            else if (totalErrors == 0)
                results["nextSteps"] = "No errors found. Warnings are informational (e.g. auto-convertible type mismatches, orphaned components, data access concerns). Review if needed but the graph should function correctly.";
            else
                results["nextSteps"] = "Fix reported errors: use disconnect_parameters to remove bad wires, connect_parameters to add correct ones, or set_values to fix component values. Then re-run validate_graph.";

            return McpToolHelper.Json(results);
        }

        /// <summary>
        /// Returns one entry per group of two or more components that can reach each other along
        /// wires, with each member's GUID and name.
        /// </summary>
        private static List<object> DetectCycles(List<IGH_Component> components)
        {
            var cycles = new List<object>();
            // The adjacency map is keyed by component instance GUID and lists the distinct
            // downstream components.
            var adj = new Dictionary<Guid, HashSet<Guid>>();
            var guidToName = new Dictionary<Guid, string>();

            foreach (var comp in components)
            {
                var id = comp.InstanceGuid;
                guidToName[id] = comp.NickName ?? comp.Name;

                if (!adj.ContainsKey(id))
                    adj[id] = new HashSet<Guid>();

                foreach (var outputParam in comp.Params.Output)
                {
                    foreach (var recipient in outputParam.Recipients)
                    {
                        var target = recipient.Attributes?.GetTopLevel?.DocObject as IGH_Component;
                        // Wires into standalone parameters are not followed, and self-edges are
                        // dropped. A path that passes through a standalone parameter therefore
                        // forms no edge.
                        if (target != null && target.InstanceGuid != id)
                            adj[id].Add(target.InstanceGuid);
                    }
                }
            }

            // Tarjan's SCC algorithm to find strongly connected components (cycles)
            var index = 0;
            var indices = new Dictionary<Guid, int>();
            var lowlinks = new Dictionary<Guid, int>();
            var stack = new Stack<Guid>();
            var onStack = new HashSet<Guid>();

            // Assigns v a discovery index and pushes it on the stack. It then explores neighbours
            // recursively, and finally pops a completed strongly connected component when v turns
            // out to be its root.
            void Strongconnect(Guid v)
            {
                indices[v] = index;
                lowlinks[v] = index;
                index++;
                stack.Push(v);
                onStack.Add(v);

                if (adj.TryGetValue(v, out var neighbors))
                {
                    foreach (var w in neighbors)
                    {
                        if (!indices.ContainsKey(w))
                        {
                            Strongconnect(w);
                            // For an unvisited neighbour, v inherits the lowest index that
                            // neighbour's subtree can reach.
                            lowlinks[v] = Math.Min(lowlinks[v], lowlinks[w]);
                        }
                        else if (onStack.Contains(w))
                        {
                            // A neighbour still on the stack is in the current component, so its
                            // discovery index can lower v's lowlink. Neighbours already popped
                            // belong to finished components and are ignored.
                            lowlinks[v] = Math.Min(lowlinks[v], indices[w]);
                        }
                    }
                }

                // When lowlink equals index, v is the root, and everything above it on the stack
                // forms its component.
                if (lowlinks[v] == indices[v])
                {
                    var scc = new List<Guid>();
                    Guid w;
                    do
                    {
                        w = stack.Pop();
                        onStack.Remove(w);
                        scc.Add(w);
                    } while (w != v);

                    // Single-node components are not cycles here, because self-edges were never
                    // added. With A→B and B→A, the scc is {A, B}, which gives one cycle entry.
                    if (scc.Count > 1)
                    {
                        cycles.Add(new
                        {
                            components = scc.Select(g => new
                            {
                                guid = g.ToString(),
                                name = guidToName.TryGetValue(g, out var name) ? name : "?"
                            }).ToArray()
                        });
                    }
                }
            }

            // The outer loop starts a search from each unvisited component, so disconnected
            // subgraphs are covered as well.
            foreach (var id in adj.Keys)
            {
                if (!indices.ContainsKey(id))
                    Strongconnect(id);
            }

            return cycles;
        }

        /// <summary>
        /// Lists components and standalone parameters that have no incoming and no outgoing wires.
        /// </summary>
        private static List<object> FindOrphans(List<IGH_Component> components, List<IGH_Param> standaloneParams)
        {
            var orphans = new List<object>();

            foreach (var comp in components)
            {
                // A component with at least one wired input or output is not an orphan, even if
                // its other parameters are unconnected.
                var hasInputs = comp.Params.Input.Any(p => p.Sources.Count > 0);
                var hasOutputs = comp.Params.Output.Any(p => p.Recipients.Count > 0);

                if (!hasInputs && !hasOutputs)
                {
                    orphans.Add(new
                    {
                        guid = comp.InstanceGuid.ToString(),
                        name = comp.NickName ?? comp.Name,
                        type = "component"
                    });
                }
            }

            foreach (var param in standaloneParams)
            {
                if (param.Sources.Count == 0 && param.Recipients.Count == 0)
                {
                    orphans.Add(new
                    {
                        guid = param.InstanceGuid.ToString(),
                        name = param.NickName ?? param.Name,
                        type = "parameter"
                    });
                }
            }

            return orphans;
        }

        /// <summary>
        /// Compares the declared data type of each wire's source against its target. It sorts the
        /// mismatches into warnings when both types implement IGH_Goo and into errors otherwise.
        /// </summary>
        private static (List<object> Errors, List<object> Warnings) FindTypeMismatchesSeparated(List<IGH_Component> components, List<IGH_Param> standaloneParams)
        {
            var errors = new List<object>();
            var warnings = new List<object>();
            // The seen set holds "sourceGuid→targetGuid" keys, so each wire is reported once, even
            // if the same target is checked twice.
            var seen = new HashSet<string>();

            void CheckParam(IGH_Param target, string targetOwnerName)
            {
                var targetType = target.Type;
                if (targetType == null) return;

                // Targets typed as IGH_Goo or GH_ObjectWrapper are skipped entirely, because they
                // accept any goo value.
                if (targetType == typeof(Grasshopper.Kernel.Types.IGH_Goo) || targetType == typeof(Grasshopper.Kernel.Types.GH_ObjectWrapper))
                    return;

                foreach (var source in target.Sources)
                {
                    var sourceType = source.Type;
                    if (sourceType == null) continue;
                    if (sourceType == targetType) continue;
                    // Exact matches and sources assignable to the target type, such as a subclass,
                    // are not mismatches.
                    if (targetType.IsAssignableFrom(sourceType)) continue;

                    var key = $"{source.InstanceGuid}→{target.InstanceGuid}";
                    if (seen.Add(key))
                    {
                        var sourceOwner = source.Attributes?.GetTopLevel?.DocObject;
                        var sourceOwnerName = sourceOwner?.NickName ?? sourceOwner?.Name ?? "?";
                        // For example, a GH_Number source into a GH_Integer target has two IGH_Goo
                        // types, so it becomes a warning with autoConvertible true. A source type
                        // that is not an IGH_Goo becomes an error.
                        var isConvertible = typeof(Grasshopper.Kernel.Types.IGH_Goo).IsAssignableFrom(sourceType)
                                            && typeof(Grasshopper.Kernel.Types.IGH_Goo).IsAssignableFrom(targetType);

                        var entry = new
                        {
                            source = new
                            {
                                component = sourceOwnerName,
                                guid = sourceOwner?.InstanceGuid.ToString(),
                                param = source.Name,
                                type = sourceType.Name
                            },
                            target = new
                            {
                                component = targetOwnerName,
                                guid = target.Attributes?.GetTopLevel?.DocObject?.InstanceGuid.ToString(),
                                param = target.Name,
                                type = targetType.Name
                            },
                            autoConvertible = isConvertible
                        };

                        // Only errors add to totalErrors, so this branch decides whether the
                        // validation reports errors.
                        if (isConvertible)
                            warnings.Add(entry);
                        else
                            errors.Add(entry);
                    }
                }
            }

            // Only component inputs and standalone parameters are checked as targets, so each wire
            // is checked from its receiving end.
            foreach (var comp in components)
            {
                var compName = comp.NickName ?? comp.Name;
                foreach (var param in comp.Params.Input)
                    CheckParam(param, compName);
            }

            foreach (var param in standaloneParams)
                CheckParam(param, param.NickName ?? param.Name);

            return (errors, warnings);
        }

        /// <summary>
        /// Flags item-access inputs whose wired sources carried more than one item or branch in the
        /// last solution.
        /// </summary>
        private static List<object> DetectDataAccessMismatches(List<IGH_Component> components)
        {
            var warnings = new List<object>();
            foreach (var comp in components)
            {
                foreach (var input in comp.Params.Input)
                {
                    // List and tree inputs expect many values, and unwired inputs have no data, so
                    // both are skipped.
                    if (input.Access != GH_ParamAccess.item) continue;
                    if (input.Sources.Count == 0) continue;

                    foreach (var source in input.Sources)
                    {
                        var sourceData = source.VolatileData;
                        if (sourceData is null) continue;

                        // More than one path means tree data. Otherwise the loop looks for a
                        // single branch with more than one item, which means list data.
                        var hasMultiplePaths = sourceData.PathCount > 1;
                        var hasMultipleItems = false;

                        foreach (var path in sourceData.Paths)
                        {
                            var branch = sourceData.get_Branch(path);
                            if (branch != null && branch.Count > 1)
                            {
                                hasMultipleItems = true;
                                break;
                            }
                        }

                        // A source holding one path with one item yields no warning. A source with
                        // 2 paths yields the tree message, and a source with 1 path and 5 items
                        // yields the list message.
                        if (hasMultiplePaths || hasMultipleItems)
                        {
                            var sourceOwner = source.Attributes?.GetTopLevel?.DocObject;
                            var sourceOwnerName = sourceOwner?.NickName ?? sourceOwner?.Name ?? "?";
                            warnings.Add(new
                            {
                                component = comp.NickName ?? comp.Name,
                                guid = comp.InstanceGuid.ToString(),
                                inputParam = input.Name,
                                inputAccessMode = "item",
                                sourceComponent = sourceOwnerName,
                                sourceParam = source.Name,
                                sourcePathCount = sourceData.PathCount,
                                sourceItemCount = source.VolatileDataCount,
                                warning = hasMultiplePaths
                                    ? "Tree data flowing into item-access input — this creates a cross-product iteration. Consider setting access to 'list' or 'tree', or use Flatten/Graft to reshape data."
                                    : "List data flowing into item-access input — the component will iterate over each item separately. If you expect a single value, check the upstream output."
                            });
                        }
                    }
                }
            }
            return warnings;
        }

        /// <summary>
        /// Collects error and warning messages from the last solution, as dictionaries carrying a
        /// "level" string that the summary counts.
        /// </summary>
        private static List<object> CollectRuntimeMessages(List<IGH_Component> components, List<IGH_Param> standaloneParams)
        {
            var messages = new List<object>();

            // Errors are gathered first and warnings after, so an object's errors come before its
            // warnings in the output.
            void Collect(IGH_ActiveObject obj, string ownerName)
            {
                // RuntimeMessages accepts a filter; level 20 = Error, level 10 = Warning
                foreach (var msg in obj.RuntimeMessages(GH_RuntimeMessageLevel.Error))
                    messages.Add(new Dictionary<string, object> { ["guid"] = obj.InstanceGuid.ToString(), ["owner"] = ownerName, ["level"] = "error", ["text"] = msg });
                foreach (var msg in obj.RuntimeMessages(GH_RuntimeMessageLevel.Warning))
                    messages.Add(new Dictionary<string, object> { ["guid"] = obj.InstanceGuid.ToString(), ["owner"] = ownerName, ["level"] = "warning", ["text"] = msg });
            }

            foreach (var comp in components)
                Collect(comp, comp.NickName ?? comp.Name);

            foreach (var param in standaloneParams)
            {
                // Only standalone parameters that are active objects can carry runtime messages.
                if (param is IGH_ActiveObject ao)
                    Collect(ao, param.NickName ?? param.Name);
            }

            return messages;
        }
    }
}
