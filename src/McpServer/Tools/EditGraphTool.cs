/*
 * Creates Grasshopper objects from a batch of requests and reports what was placed. Execute turns
 * each entry into a component type id, either by parsing componentTypeId or by fuzzy name lookup
 * through ComponentResolver. It then emits the object from the component server, adds it to the
 * active document and adds an add-action to one shared undo record. Entries without explicit x/y
 * are stacked in a column that starts right of the current selection, or at (200, 200) when
 * nothing is selected. A failing entry adds an error and the batch goes on; the undo record is
 * committed only if something was created, and then a new solution runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.McpServer.Tools;

internal class EditGraphTool : McpToolBase<EditGraphInput>
{
    public override string Name => "edit_graph";
    public override string Description =>
        "Creates new Grasshopper components on the canvas. " +
        "**Batch all components in one call.** Each entry specifies a component by " +
        "componentTypeId OR by name (fuzzy-matched — no need to call find_component_type first for common components). " +
        "Returns instance GUIDs, plus input/output parameter names needed for connect_parameters and set_values. " +
        "**Always prefer native components over C# or Python scripts.** " +
        "Grasshopper has 1000+ native components for math, geometry, lists, data trees, text, and more. " +
        "Use find_component_type to discover available components before considering create_script. " +
        "**Note**: x/y positions are initial placement only. " +
        "Calling layout_graph afterward will override these positions with topology-aware layout. " +
        "Example: {\"components\":[{\"name\":\"Number Slider\",\"nickname\":\"Radius\",\"x\":100,\"y\":100}," +
        "{\"name\":\"Circle\",\"x\":400,\"y\":100},{\"name\":\"Extrude\",\"x\":700,\"y\":100}]}";

    public override McpInputSchema InputSchema => new()
    {
        Properties =
        {
            ["components"] = new McpPropertySchema
            {
                Type = "array",
                Description = "Array of components to create",
                Items = new McpPropertySchema
                {
                    Type = "object",
                    Description = "{ componentTypeId?: string, name?: string, nickname?: string, x?: number, y?: number }. " +
                                  "Supply componentTypeId (exact) or name (fuzzy-matched). If both provided, componentTypeId takes priority."
                }
            }
        },
        Required = new List<string> { "components" }
    };

    protected override McpToolCallResult Execute(EditGraphInput input)
    {
        // Null and empty lists are both rejected before the document is touched, so no undo record
        // or solution is started for an empty call.
        if (input.Components == null || input.Components.Count == 0)
            return McpToolHelper.Error("Missing 'components' parameter");

        // ActiveCanvas is null when no canvas is open; the null-conditional turns that into a null
        // document and an error result.
        var doc = Instances.ActiveCanvas?.Document;
        if (doc == null)
            return McpToolHelper.Error("No active Grasshopper document");

        var createdComponents = new List<object>();
        var errors = new List<string>();
        int successCount = 0;

        // Example of the selection-based start: right edges 300 and 450 with vertical centres 100
        // and 200 give startX 450 + 80 = 530 and startY (100 + 200) / 2 = 150.
        float startX = 200f, startY = 200f;
        var selected = doc.SelectedObjects();
        if (selected != null && selected.Count > 0)
        {
            float maxRight = float.MinValue;
            float avgY = 0f;
            // Tracks the rightmost edge and sums the vertical centres of the selected objects,
            // which are then averaged.
            foreach (var sel in selected)
            {
                if (sel.Attributes == null) continue;
                var bounds = sel.Attributes.Bounds;
                if (bounds.Right > maxRight) maxRight = bounds.Right;
                avgY += bounds.Y + bounds.Height / 2f;
            }
            avgY /= selected.Count;
            startX = maxRight + 80f;
            startY = avgY;
        }

        // One record gathers every addition in the batch, so a single undo removes everything this
        // call created.
        var undo = new GH_UndoRecord("MCP: Edit Graph");

        foreach (var node in input.Components)
        {
            Guid id = Guid.Empty;
            string? resolvedVia = null;

            // A componentTypeId that fails to parse leaves id empty, so the entry falls through to
            // name lookup if a name is given.
            if (!string.IsNullOrEmpty(node.ComponentTypeId) && Guid.TryParse(node.ComponentTypeId, out id))
            {
                resolvedVia = "guid";
            }

            // Name lookup runs only when no GUID was taken, which gives componentTypeId priority as
            // the schema states.
            if (id == Guid.Empty && !string.IsNullOrEmpty(node.Name))
            {
                // ResolveByName gives back a chosen proxy, or null, together with a ranked
                // candidate list; on success the first candidate's score is logged.
                var (proxy, candidates) = ComponentResolver.ResolveByName(node.Name);
                if (proxy != null)
                {
                    id = proxy.Guid;
                    resolvedVia = $"name '{node.Name}' → '{proxy.Desc.Name}'";
                    BedrockLog.Debug($"MCP edit_graph: resolved {resolvedVia} (score {candidates[0].Score})");
                }
                else
                {
                    // When nothing matches, the error lists each candidate's name, score and guid
                    // so the caller can retry with an exact componentTypeId.
                    var candidateList = candidates.Count > 0
                        ? string.Join(", ", candidates.Select(c => $"'{c.Proxy.Desc.Name}' (score {c.Score}, guid {c.Proxy.Guid})"))
                        : "(no matches)";
                    errors.Add($"Could not resolve component name '{node.Name}'. " +
                               $"Top candidates: {candidateList}. Use find_component_type for better control.");
                    BedrockLog.Warn($"MCP edit_graph: name '{node.Name}' unresolved. Candidates: {candidateList}");
                    continue;
                }
            }

            // Reached when neither field gave an id, for example an unparsable componentTypeId
            // with no name.
            if (id == Guid.Empty)
            {
                errors.Add("Each component requires 'componentTypeId' or 'name'");
                continue;
            }

            // A null result is reported for this entry only, and nothing is added to the document.
            var obj = Instances.ComponentServer.EmitObject(id);
            if (obj == null)
            {
                errors.Add($"Failed to create component {id}");
                continue;
            }

            if (!string.IsNullOrEmpty(node.Nickname))
                obj.NickName = node.Nickname;

            // Attributes must exist before the pivot, layout and bounds below are used through
            // them.
            if (obj.Attributes == null)
                obj.CreateAttributes();

            // Explicit x/y win over the running column position; a missing coordinate takes the
            // column value.
            float posX = node.X ?? startX;
            float posY = node.Y ?? startY;

            // Appended at the end of the object list (index int.MaxValue) without an immediate
            // update; undo is handled by the action added to the batch record.
            doc.AddObject(obj, false, int.MaxValue);
            undo.AddAction(new GH_AddObjectAction(obj));
            // ExpireLayout makes the attributes recompute their bounds from the new pivot, and
            // those bounds feed the vertical offset at the end of the loop.
            obj.Attributes.Pivot = new System.Drawing.PointF(posX, posY);
            obj.Attributes.ExpireLayout();

            successCount++;

            var entry = new Dictionary<string, object>
            {
                ["componentId"] = obj.InstanceGuid.ToString(),
                ["componentTypeId"] = id.ToString(),
                ["name"] = obj.Name,
                ["nickName"] = obj.NickName,
                ["position"] = new { x = posX, y = posY }
            };
            // resolvedVia is reported only for name lookups, since a guid match just echoes what
            // the caller sent.
            if (resolvedVia != null && resolvedVia != "guid")
                entry["resolvedVia"] = resolvedVia;

            // Only IGH_Component objects have input/output lists; standalone objects such as
            // sliders get neither key.
            if (obj is IGH_Component comp)
            {
                // Indexes follow the parameter order, which is what connect_parameters and
                // set_values refer to.
                entry["inputs"] = comp.Params.Input.Select((p, i) => new { index = i, name = p.Name, type = p.TypeName }).ToArray();
                entry["outputs"] = comp.Params.Output.Select((p, i) => new { index = i, name = p.Name, type = p.TypeName }).ToArray();
            }

            // The hint may be null when no rule in GetComponentHint applies.
            entry["hint"] = GetComponentHint(obj, id);

            createdComponents.Add(entry);

            // Offset next component vertically to avoid overlap
            startY += (obj.Attributes.Bounds.Height > 0 ? obj.Attributes.Bounds.Height : 60f) + 30f;
        }

        // An empty record is not pushed, so a batch where every entry failed leaves the undo stack
        // unchanged.
        if (successCount > 0)
            doc.UndoUtil.RecordEvent(undo);
        doc.NewSolution(true);

        // Errors and NextStep are left null when they do not apply.
        return McpToolHelper.Json(new
        {
            Components = createdComponents,
            Created = successCount,
            Errors = errors.Count > 0 ? errors : null,
            NextStep = successCount > 0 ? "Use connect_parameters to wire components, set_values to configure sliders/panels/toggles, then validate_graph to verify." : null
        });
    }

    /// <summary>
    /// Returns a usage note for set_values or create_script, or null. Checks run in order: concrete
    /// special types first, then case-sensitive name substrings, then fixed script type guids. An
    /// earlier match wins, so a slider whose name contains "Expression" still gets the slider hint.
    /// </summary>
    private static string? GetComponentHint(IGH_DocumentObject obj, Guid componentGuid)
    {
        // Type-based hints (most reliable)
        if (obj is Grasshopper.Kernel.Special.GH_NumberSlider)
            return "Use set_values to set numeric value, min, max, decimalPlaces.";
        if (obj is Grasshopper.Kernel.Special.GH_Panel)
            return "Use set_values to set text content.";
        if (obj is Grasshopper.Kernel.Special.GH_BooleanToggle)
            return "Use set_values with \"true\" or \"false\".";
        if (obj is Grasshopper.Kernel.Special.GH_ColourSwatch)
            return "Use set_values with hex colour e.g. \"#FF0000\".";
        if (obj is Grasshopper.Kernel.Special.GH_GraphMapper)
            return "Use set_values with graph type name e.g. \"Bezier\", \"Linear\", \"Sine\".";

        // Check if this is an Expression component — writable expression parameter
        var name = obj.Name ?? "";
        // Any object whose name contains either word gets the expression hint, whatever its type.
        if (name.Contains("Expression") || name.Contains("Evaluate"))
            return "Use set_values with expression string e.g. \"x+y*2\".";

        // Script component detection via GUID (more reliable than Name, which can be e.g. "Python 3" instead of "Script")
        var guidStr = componentGuid.ToString().ToUpperInvariant();
        if (guidStr == "414314B3-E6A0-42F5-B3C0-AF8A2E0C6E80" || // GH1: C# Script
            guidStr == "AFBF06D8-B2AE-4E6D-A4BF-C3AA703EEE25" || // GH1: Python Script
            guidStr == "410755B1-224A-4C1E-A407-BF32FB45EA7E" || // GH2: C# Script
            guidStr == "39EE53F7-F3CF-4E8F-B9AA-1F4E77B8033B" || // GH2: Python Script
            name.Contains("Script") || name.Contains("Python"))
            return "Script component placed. Use create_script to inject code — but prefer native components when possible.";

        return null;
    }
}
