/*
 * Builds or rebuilds a Grasshopper cluster from a JSON description of its boundary ports, internal
 * components and wiring. Execute first gets an existing cluster or adds a new one with an undo
 * record. It then assembles a fresh nested GH_Document that holds the boundary hooks and emitted
 * components, and wires them through a per-call id map in which id 0 stands for the boundary. The
 * inner document is solved, loaded into the cluster with CreateFromDocument, and the cluster's
 * attributes are recreated and its solution expired. Failures on single components or connections
 * are gathered as warnings and returned with the result rather than aborting the call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.Json.Nodes;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Rhino;

namespace Bedrock.McpServer.Tools;

/// <summary>
/// Exposed as the "edit_cluster" tool; the base class hands Execute an already-deserialized
/// EditClusterInput.
/// </summary>
internal class EditClusterTool : McpToolBase<EditClusterInput>
{
    public override string Name => "edit_cluster";

    public override string Description =>
        "Creates or updates a Grasshopper cluster with an internal subgraph. " +
        "Define boundary inputs/outputs, internal components (by componentTypeId or fuzzy name), and internal wiring. " +
        "Connections reference components by their 'id' field (local to this call). " +
        "Use id=0 to reference the cluster boundary itself — fromParam/toParam then refers to a boundary input/output by name. " +
        "Example: " +
        "{\"nickname\":\"MyCluster\",\"inputs\":[{\"name\":\"X\"}],\"outputs\":[{\"name\":\"Result\"}]," +
        "\"components\":[{\"id\":1,\"name\":\"Addition\"}]," +
        "\"connections\":[{\"fromId\":0,\"fromParam\":\"X\",\"toId\":1,\"toParam\":\"A\"}]}";

    public override McpInputSchema InputSchema => new()
    {
        Properties = new Dictionary<string, McpPropertySchema>
        {
            ["componentId"] = new() { Type = "string", Description = "Optional: instanceGuid of an existing cluster to rebuild. If omitted, a new cluster is created." },
            ["nickname"] = new() { Type = "string", Description = "Optional nickname for the cluster" },
            ["description"] = new() { Type = "string", Description = "Optional description for the cluster" },
            ["x"] = new() { Type = "number", Description = "Optional X position on the canvas" },
            ["y"] = new() { Type = "number", Description = "Optional Y position on the canvas" },
            ["inputs"] = new()
            {
                Type = "array",
                Description = "Cluster input boundary parameters. Each: { name: string }. " +
                              "These become the cluster's external input ports.",
                Items = new McpPropertySchema { Type = "object" }
            },
            ["outputs"] = new()
            {
                Type = "array",
                Description = "Cluster output boundary parameters. Each: { name: string }. " +
                              "These become the cluster's external output ports.",
                Items = new McpPropertySchema { Type = "object" }
            },
            ["components"] = new()
            {
                Type = "array",
                Description = "Internal components. Each: { id: int (local reference), componentTypeId?: string, " +
                              "name?: string (fuzzy-matched), nickname?: string }. Use id 0 for the cluster boundary (reserved).",
                Items = new McpPropertySchema { Type = "object" }
            },
            ["connections"] = new()
            {
                Type = "array",
                Description = "Internal wiring. Each: { fromId: int, fromParam: string, toId: int, toParam: string }. " +
                              "Use id 0 to reference cluster boundary inputs (fromId=0, fromParam=input name) or outputs (toId=0, toParam=output name).",
                Items = new McpPropertySchema { Type = "object" }
            }
        },
        Required = new List<string> { "components" }
    };

    protected override McpToolCallResult Execute(EditClusterInput input)
    {
        // Checked before the document is touched, so an empty request neither creates a cluster
        // nor records undo.
        if (input.Components == null || input.Components.Count == 0)
            return McpToolHelper.Error("'components' is required and must contain at least one component");

        var doc = Instances.ActiveCanvas?.Document;
        if (doc == null) return McpToolHelper.Error("No active Grasshopper document");

        GH_Cluster cluster;
        bool isNew;
        if (!string.IsNullOrEmpty(input.ComponentId))
        {
            if (!Guid.TryParse(input.ComponentId, out var existingId))
                return McpToolHelper.Error("Invalid componentId GUID");
            // A missing id and an object that is not a GH_Cluster both end up null here and get
            // the same error.
            cluster = doc.FindObject(existingId, true) as GH_Cluster;
            if (cluster == null)
                return McpToolHelper.Error($"Object '{input.ComponentId}' is not a cluster");
            // Recorded before any change so the whole rebuild of an existing cluster can be undone
            // as one step.
            cluster.RecordUndoEvent("MCP: Edit Cluster");
            isNew = false;
        }
        else
        {
            cluster = new GH_Cluster();
            // A new cluster is added to the document first and then wrapped in an add-object undo
            // record, so undo removes it again.
            doc.AddObject(cluster, false);
            doc.UndoUtil.RecordEvent(new GH_UndoRecord("MCP: Edit Cluster", new GH_AddObjectAction(cluster)));
            cluster.CreateAttributes();
            // Each coordinate falls back on its own, so giving only X=50 places the cluster at
            // (50, 200).
            cluster.Attributes.Pivot = new PointF(input.X ?? 200f, input.Y ?? 200f);
            cluster.Attributes.ExpireLayout();
            isNew = true;
        }

        // Empty or missing values leave the cluster's current nickname and description unchanged.
        if (!string.IsNullOrEmpty(input.Nickname))
            cluster.NickName = input.Nickname;
        if (!string.IsNullOrEmpty(input.Description))
            cluster.Description = input.Description;

        // The internal graph is built from nothing on every call; nothing from an existing
        // cluster's contents is copied into it.
        var inner = new GH_Document();
        inner.Nested = true;
        inner.Owner = cluster;

        // A missing array falls back to one port ("x" or "result"), but an empty array gives no
        // ports; blank names are dropped, so [{name:"A"},{name:""}] gives ["A"].
        var inputNames  = input.Inputs?.Select(p => p.Name).Where(n => !string.IsNullOrEmpty(n)).ToList() ?? new List<string> { "x" };
        var outputNames = input.Outputs?.Select(p => p.Name).Where(n => !string.IsNullOrEmpty(n)).ToList() ?? new List<string> { "result" };

        var warnings = new List<string>();

        var boundaryInputs = new List<IGH_DocumentObject>();
        var boundaryOutputs = new List<IGH_DocumentObject>();

        // Input hooks are stacked in a column at x=24, 40 units apart: y = 24, 64, 104, and so on.
        float hookY = 24f;
        foreach (var name in inputNames)
        {
            // Both capitalizations of the display name are tried before the reflection fallback in
            // CreateBoundaryHook.
            var bi = CreateBoundaryHook(inner, new[] { "Cluster Input", "Cluster input" }, "Grasshopper.Kernel.Special.GH_ClusterInput", 24f, hookY, name);
            if (bi != null) boundaryInputs.Add(bi);
            else warnings.Add($"Failed to create cluster input hook '{name}'");
            hookY += 40f;
        }

        hookY = 24f;
        foreach (var name in outputNames)
        {
            // Output hooks mirror the inputs in a column at x=600, with hookY reset so both
            // columns start at the top.
            var bo = CreateBoundaryHook(inner, new[] { "Cluster Output", "Cluster output" }, "Grasshopper.Kernel.Special.GH_ClusterOutput", 600f, hookY, name);
            if (bo != null) boundaryOutputs.Add(bo);
            else warnings.Add($"Failed to create cluster output hook '{name}'");
            hookY += 40f;
        }

        var componentsById = new Dictionary<int, IGH_DocumentObject>();
        var createdComponents = new List<object>();
        // Internal components go in a middle column at x=200, between the input and output hooks.
        var placeX = 200f;
        var placeY = 24f;
        foreach (var node in input.Components)
        {
            // Id 0 would clash with the boundary marker used by connections, so such an entry is
            // skipped with a warning.
            if (node.Id == 0)
            {
                warnings.Add("id 0 is reserved for the cluster boundary; use a nonzero id");
                continue;
            }

            Guid guid = Guid.Empty;
            // A parseable componentTypeId wins over name; an unparseable one falls through to
            // name, and with no name the guid stays empty and is reported below.
            if (!string.IsNullOrEmpty(node.ComponentTypeId) && Guid.TryParse(node.ComponentTypeId, out guid)) { }
            else if (!string.IsNullOrEmpty(node.Name))
            {
                var (proxy, candidates) = ComponentResolver.ResolveByName(node.Name);
                if (proxy != null) guid = proxy.Guid;
                else
                {
                    // On a failed fuzzy match the scored candidates are listed in the warning,
                    // e.g. "'Addition' (score 80)", so the caller can retry with an exact name.
                    var hint = candidates.Count > 0
                        ? string.Join(", ", candidates.Select(c => $"'{c.Proxy.Desc.Name}' (score {c.Score})"))
                        : "(no matches)";
                    warnings.Add($"Could not resolve '{node.Name}'. Candidates: " + hint);
                    continue;
                }
            }

            if (guid == Guid.Empty)
            {
                warnings.Add($"Component id {node.Id} requires 'componentTypeId' or 'name'");
                continue;
            }

            // EmitObject instantiates the component type registered under this guid; a null result
            // means no usable type, and the entry is skipped.
            var obj = Instances.ComponentServer.EmitObject(guid);
            if (obj == null) { warnings.Add($"Failed to create component for id {node.Id}"); continue; }

            if (!string.IsNullOrEmpty(node.Nickname))
                obj.NickName = node.Nickname;

            obj.CreateAttributes();
            inner.AddObject(obj, false);
            obj.Attributes.Pivot = new PointF(placeX, placeY);
            obj.Attributes.ExpireLayout();
            // Bounds may still be zero before the first layout, so 60 is assumed: a zero-height
            // component moves the next one down by 90.
            placeY += (obj.Attributes.Bounds.Height > 0 ? obj.Attributes.Bounds.Height : 60f) + 30f;

            // With duplicate ids the later component replaces the earlier one in the map, so wires
            // reach only the later one, though both stay in the inner document and in the report.
            componentsById[node.Id] = obj;
            createdComponents.Add(new { id = node.Id, componentId = obj.InstanceGuid.ToString(), name = obj.Name, nickname = obj.NickName });
        }

        // Counts only wires actually added, so the caller can compare it with the number of
        // requested connections.
        int wiresCreated = 0;
        if (input.Connections != null)
        {
            foreach (var conn in input.Connections)
            {
                try
                {
                    IGH_Param source = null;
                    IGH_Param target = null;

                    // As a source, id 0 means a cluster input hook, whose outgoing side feeds the
                    // internal graph.
                    if (conn.FromId == 0)
                    {
                        source = FindBoundaryOutputParam(boundaryInputs, conn.FromParam);
                        if (source == null) warnings.Add($"Cluster input '{conn.FromParam}' not found");
                    }
                    else if (componentsById.TryGetValue(conn.FromId, out var fromObj))
                    {
                        source = ResolveOutputParam(fromObj, conn.FromParam);
                        if (source == null) warnings.Add($"Output param '{conn.FromParam}' not found on component {conn.FromId}");
                    }
                    else
                    {
                        warnings.Add($"fromId {conn.FromId} not found");
                    }

                    // As a target, id 0 means a cluster output hook, which receives data from the
                    // internal graph.
                    if (conn.ToId == 0)
                    {
                        target = FindBoundaryInputParam(boundaryOutputs, conn.ToParam);
                        if (target == null) warnings.Add($"Cluster output '{conn.ToParam}' not found");
                    }
                    else if (componentsById.TryGetValue(conn.ToId, out var toObj))
                    {
                        target = ResolveInputParam(toObj, conn.ToParam);
                        if (target == null) warnings.Add($"Input param '{conn.ToParam}' not found on component {conn.ToId}");
                    }
                    else
                    {
                        warnings.Add($"toId {conn.ToId} not found");
                    }

                    // Both ends must resolve; an unresolved end has already added its own warning,
                    // so a bad connection can produce two warnings and no wire.
                    if (source != null && target != null)
                    {
                        target.AddSource(source);
                        wiresCreated++;
                    }
                }
                catch (Exception ex)
                {
                    // A throwing connection is reported and the loop goes on with the remaining
                    // connections.
                    warnings.Add("Connection error: " + ex.Message);
                }
            }
        }

        // The inner document is solved before it is loaded; a failure here is only logged and does
        // not stop the call.
        try { inner.NewSolution(true); }
        catch (Exception ex) { BedrockLog.Debug("EditClusterTool: inner NewSolution failed: " + ex.Message); }

        try
        {
            cluster.CreateFromDocument(inner);
        }
        catch (Exception ex)
        {
            // The cluster is kept in the document even if loading the inner graph fails, and the
            // failure is returned among the errors.
            warnings.Add("CreateFromDocument failed: " + ex.Message);
            BedrockLog.Error("EditClusterTool: CreateFromDocument failed", ex);
        }

        try
        {
            // Attributes are dropped and recreated because CreateFromDocument changes the
            // cluster's ports, and the old attributes would still lay out the former inputs and
            // outputs. The pivot is kept across the recreation, so an existing cluster is moved only
            // when both X and Y are given.
            var pivot = !isNew && input.X != null && input.Y != null ? new PointF(input.X.Value, input.Y.Value) : cluster.Attributes.Pivot;
            // Setting attributes to null first makes CreateAttributes build a fresh instance
            // instead of keeping the old one.
            cluster.Attributes = null;
            cluster.CreateAttributes();
            cluster.Attributes.Pivot = pivot;
            cluster.Attributes?.ExpireLayout();
        }
        catch (Exception ex) { BedrockLog.Debug("EditClusterTool: attribute refresh failed: " + ex.Message); }

        // Expiring with recompute solves the cluster in its parent document; any exception here is
        // ignored.
        try { cluster.ExpireSolution(true); } catch { }

        var runtimeErrors = new List<string>();
        var runtimeWarnings = new List<string>();
        // Messages are read after the solution expires, so they reflect the rebuilt cluster.
        if (cluster is IGH_ActiveObject activeCluster)
        {
            var errs = activeCluster.RuntimeMessages(GH_RuntimeMessageLevel.Error);
            if (errs != null) runtimeErrors.AddRange(errs);
            var warns = activeCluster.RuntimeMessages(GH_RuntimeMessageLevel.Warning);
            if (warns != null) runtimeWarnings.AddRange(warns);
        }

        var result = new Dictionary<string, object?>
        {
            ["componentId"] = cluster.InstanceGuid.ToString(),
            ["isNew"] = isNew,
            ["inputs"] = inputNames,
            ["outputs"] = outputNames,
            ["componentsCreated"] = createdComponents,
            ["wiresCreated"] = wiresCreated
        };
        // Optional keys are added only when non-empty, so a clean run returns just the six base
        // fields.
        if (warnings.Count > 0) result["errors"] = warnings;
        if (runtimeErrors.Count > 0) result["runtimeErrors"] = runtimeErrors;
        if (runtimeWarnings.Count > 0) result["runtimeWarnings"] = runtimeWarnings;

        return McpToolHelper.Json(result);
    }

    /// <summary>
    /// Returns a hook added to the target document at (x, y), or null when neither lookup path can
    /// produce an instance. It first asks the component server for each display name in turn and
    /// then falls back to creating the type by reflection from the Grasshopper assembly.
    /// </summary>
    private static IGH_DocumentObject CreateBoundaryHook(GH_Document target, string[] displayNames, string reflectTypeName, float x, float y, string nick)
    {
        IGH_ObjectProxy proxy = null;
        foreach (var name in displayNames)
        {
            proxy = Instances.ComponentServer.FindObjectByName(name, true, true);
            if (proxy != null) break;
        }
        IGH_DocumentObject instance = null;
        if (proxy != null)
        {
            try { instance = proxy.CreateInstance(); } catch { }
        }
        if (instance == null)
        {
            try
            {
                // Reflection is used only when no proxy was found or when the proxy failed to
                // instantiate; any exception leaves instance null.
                var t = typeof(GH_Cluster).Assembly.GetType(reflectTypeName);
                if (t != null) instance = Activator.CreateInstance(t) as IGH_DocumentObject;
            }
            catch { }
        }
        if (instance == null) return null;

        target.AddObject(instance, false);
        instance.CreateAttributes();
        instance.Attributes.Pivot = new PointF(x, y);
        instance.Attributes.ExpireLayout();
        // The nickname is what the boundary lookups match on; a blank name keeps the hook's
        // default nickname.
        if (!string.IsNullOrWhiteSpace(nick))
            instance.NickName = nick;

        if (instance is IGH_ActiveObject ao) ao.ExpireSolution(true);
        return instance;
    }

    // Inside the cluster, an input hook acts as an OUTPUT port. For
    // cluster-boundary source references we want the param object that internal
    // consumers connect FROM.
    private static IGH_Param FindBoundaryOutputParam(List<IGH_DocumentObject> boundaryInputs, string paramName)
    {
        // Two passes are made: an exact case-insensitive nickname match first, then a prefix
        // match. For example, "Res" finds a hook named "Result" only when no hook is named exactly
        // "Res".
        foreach (var b in boundaryInputs)
        {
            // A hook that is a component contributes its first output; a hook that is itself a
            // param is returned as is.
            if (b is IGH_Component c && string.Equals(b.NickName, paramName, StringComparison.OrdinalIgnoreCase))
                return c.Params.Output.FirstOrDefault();
            if (b is IGH_Param p && string.Equals(b.NickName, paramName, StringComparison.OrdinalIgnoreCase))
                return p;
        }
        foreach (var b in boundaryInputs)
        {
            // A null paramName throws in StartsWith here, and the caller's per-connection catch
            // turns that into a "Connection error" warning.
            if (b.NickName != null && b.NickName.StartsWith(paramName, StringComparison.OrdinalIgnoreCase))
            {
                if (b is IGH_Component c) return c.Params.Output.FirstOrDefault();
                if (b is IGH_Param p) return p;
            }
        }
        return null;
    }

    // Conversely, for a cluster-boundary target (e.g. boundary output hook) we
    // want the param internal producers connect TO — its Input.
    private static IGH_Param FindBoundaryInputParam(List<IGH_DocumentObject> boundaryOutputs, string paramName)
    {
        // Uses the same exact-then-prefix order as FindBoundaryOutputParam, but returns the side
        // that receives data.
        foreach (var b in boundaryOutputs)
        {
            if (b is IGH_Component c && string.Equals(b.NickName, paramName, StringComparison.OrdinalIgnoreCase))
                return c.Params.Input.FirstOrDefault();
            if (b is IGH_Param p && string.Equals(b.NickName, paramName, StringComparison.OrdinalIgnoreCase))
                return p;
        }
        foreach (var b in boundaryOutputs)
        {
            if (b.NickName != null && b.NickName.StartsWith(paramName, StringComparison.OrdinalIgnoreCase))
            {
                if (b is IGH_Component c) return c.Params.Input.FirstOrDefault();
                if (b is IGH_Param p) return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Lookup order is: an in-range index ("1" gives the second output), then a case-insensitive
    /// match on name or nickname, then the first output. An unmatched name therefore still wires to
    /// output 0, and null comes back only when the component has no outputs or the object is
    /// neither a component nor a param.
    /// </summary>
    private static IGH_Param ResolveOutputParam(IGH_DocumentObject obj, string nameOrIndex)
    {
        if (obj is IGH_Component comp)
        {
            if (int.TryParse(nameOrIndex, out var idx) && idx >= 0 && idx < comp.Params.Output.Count)
                return comp.Params.Output[idx];
            foreach (var p in comp.Params.Output)
            {
                if (string.Equals(p.Name, nameOrIndex, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(p.NickName, nameOrIndex, StringComparison.OrdinalIgnoreCase))
                    return p;
            }
            return comp.Params.Output.FirstOrDefault();
        }
        // A standalone param object acts as its own output, so it can be wired directly.
        if (obj is IGH_Param p2) return p2;
        return null;
    }

    /// <summary>
    /// Mirrors ResolveOutputParam over inputs, with the same index, then name, then first-input
    /// fallback.
    /// </summary>
    private static IGH_Param ResolveInputParam(IGH_DocumentObject obj, string nameOrIndex)
    {
        if (obj is IGH_Component comp)
        {
            if (int.TryParse(nameOrIndex, out var idx) && idx >= 0 && idx < comp.Params.Input.Count)
                return comp.Params.Input[idx];
            foreach (var p in comp.Params.Input)
            {
                if (string.Equals(p.Name, nameOrIndex, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(p.NickName, nameOrIndex, StringComparison.OrdinalIgnoreCase))
                    return p;
            }
            return comp.Params.Input.FirstOrDefault();
        }
        if (obj is IGH_Param p2) return p2;
        return null;
    }

    /// <summary>
    /// Treats an object as a boundary hook when its runtime type name contains "ClusterInput" or
    /// "ClusterOutput", or its display name equals "Cluster input"/"Cluster output", ignoring case.
    /// A null object yields false, since both strings fall back to empty.
    /// </summary>
    internal static bool IsClusterBoundaryHook(IGH_DocumentObject o)
    {
        var typeName = o?.GetType()?.Name ?? "";
        var name = o?.Name ?? "";
        return typeName.IndexOf("ClusterInput", StringComparison.OrdinalIgnoreCase) >= 0 ||
               typeName.IndexOf("ClusterOutput", StringComparison.OrdinalIgnoreCase) >= 0 ||
               name.Equals("Cluster input", StringComparison.OrdinalIgnoreCase) ||
               name.Equals("Cluster output", StringComparison.OrdinalIgnoreCase);
    }
}
