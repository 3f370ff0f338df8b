/*
 * Creates or updates a Grasshopper script component from a tool call, writes source code into it,
 * runs a solution and reports what the component then says. Execute drives the whole path: it
 * resolves an existing component by GUID or builds one through CreateNewScriptComponent, then
 * records undo, renames and retypes parameters through ConfigureParameters, injects the code,
 * re-solves, and builds a JSON result with errors, warnings and a variable guide. Type hints and
 * access levels are applied by looking up parameter members by name through reflection, trying
 * several routes in turn. A list of type-hint warnings is filled during configuration and returned
 * with the result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.McpServer.Tools;

/// <summary>
/// Only Execute holds behaviour; Name, Description and InputSchema are fixed text. The
/// description's rule that output index 0 named 'out' is a print sink matches the reserved test
/// used in ConfigureParameters, BuildScriptVariableGuide and the result.
/// </summary>
internal class CreateScriptTool : McpToolBase<CreateScriptInput>
{
    public override string Name => "create_script";

    public override string Description =>
        "Creates or updates a C#/Python script component on the canvas, injects code, " +
        "executes it, and returns compilation/runtime errors. " +
        "**LAST RESORT — use only when the required logic truly cannot be achieved with native Grasshopper components.** " +
        "Grasshopper ships 1000+ native components covering math, geometry, data trees, lists, text, color, " +
        "intersections, transformations, and more. Most tasks (including math expressions, list operations, " +
        "data tree manipulation, curve/surface/mesh operations, and conditional logic) can be solved natively. " +
        "**Before calling create_script**, use find_component_type to verify no native component exists for the operation. " +
        "Legitimate script uses: custom algorithms with loops/recursion not expressible as component graphs, " +
        "external API calls, complex text parsing, or domain-specific computations with no native equivalent. " +
        "**Do NOT use scripts for**: addition/subtraction/multiplication (use Expression or Math components), " +
        "list filtering (use Cull/Dispatch/Member Index), data tree ops (use Graft/Flatten/Path Mapper), " +
        "conditional logic (use Gate/Stream Filter), geometry creation (use Construct Point/Line/Plane etc.), " +
        "or any operation that has a native component equivalent. " +
        "When updating (via componentId), code is replaced in-place. The response includes errors so you can " +
        "fix and re-call until errors are empty. Input/output parameters can specify type hints (double, string, " +
        "Point3d, Curve, Brep, Mesh) and access levels (item, list, tree). " +
        "**IMPORTANT**: The first output (index 0, named 'out') is a reserved log/print sink — use Print() to " +
        "write to it. Custom-named outputs are assignable variables starting from the SECOND output (index 1+). " +
        "For example, with outputs [{name:'A'},{name:'B'}], assign values as 'A = result1; B = result2;' in your code. " +
        "Example: {\"language\":\"C#\",\"code\":\"A = x + y;\",\"inputs\":[{\"name\":\"x\",\"typeHint\":\"double\"},{\"name\":\"y\",\"typeHint\":\"double\"}],\"outputs\":[{\"name\":\"A\",\"typeHint\":\"double\"}]}";

    /// <summary>
    /// A new schema object is built on each read. Only 'code' is required, and array items are
    /// typed only as objects, so an item without a name passes the schema and is later skipped by
    /// ConfigureParameters.
    /// </summary>
    public override McpInputSchema InputSchema => new()
    {
        Properties =
        {
            ["componentId"] = new McpPropertySchema
            {
                Type = "string",
                Description = "Optional: instanceGuid of an existing script component to update. If omitted, a new script component is created.",
            },
            ["language"] = new McpPropertySchema
            {
                Type = "string",
                Description = "Script language: 'C#' or 'Python'. Defaults to 'C#'.",
                Enum = new List<string> { "C#", "Python" },
            },
            ["code"] = new McpPropertySchema
            {
                Type = "string",
                Description = "The full source code to inject into the script component. For C# (Rhino 8): provide the complete RunScript method body or full class. For Python: provide the full script.",
            },
            ["nickname"] = new McpPropertySchema
            {
                Type = "string",
                Description = "Optional nickname for the script component",
            },
            ["x"] = new McpPropertySchema
            {
                Type = "number",
                Description = "Optional X position on the canvas",
            },
            ["y"] = new McpPropertySchema
            {
                Type = "number",
                Description = "Optional Y position on the canvas",
            },
            ["inputs"] = new McpPropertySchema
            {
                Type = "array",
                Description = "Optional array of input parameter definitions. Each: { name: string, typeHint?: string (e.g. 'double', 'string', 'Point3d', 'int', 'bool', 'Curve', 'Brep', 'Mesh'), access?: 'item'|'list'|'tree' }",
                Items = new McpPropertySchema { Type = "object" },
            },
            ["outputs"] = new McpPropertySchema
            {
                Type = "array",
                Description = "Optional array of output parameter definitions. Each: { name: string, typeHint?: string }",
                Items = new McpPropertySchema { Type = "object" },
            },
        },
        Required = new List<string> { "code" },
    };

    protected override McpToolCallResult Execute(CreateScriptInput input)
    {
        // Checked before any document lookup, so an empty call changes nothing; the same Code is
        // later measured for codeLength.
        if (string.IsNullOrEmpty(input.Code))
            return McpToolHelper.Error("'code' is required");

        var doc = Grasshopper.Instances.ActiveCanvas?.Document;
        if (doc == null)
            return McpToolHelper.Error("No active Grasshopper document");

        IGH_DocumentObject? targetObj;
        bool isNew = false;
        // Starts as the requested language, defaulting to C#. For an existing component it is
        // replaced by the component's own language, so a 'language' argument has no effect on
        // updates.
        string language = input.Language ?? "C#";

        // ── Resolve or create the script component ────────────────

        if (!string.IsNullOrEmpty(input.ComponentId))
        {
            if (!Guid.TryParse(input.ComponentId, out var guid))
                return McpToolHelper.Error("Invalid componentId GUID");

            // The object found must also pass IsScriptComponent, so a valid GUID of an ordinary
            // component is refused rather than edited.
            targetObj = doc.FindObject(guid, true);
            if (targetObj == null)
                return McpToolHelper.Error($"Component not found: {input.ComponentId}");

            if (!ScriptComponentHelper.IsScriptComponent(targetObj))
                return McpToolHelper.Error($"Component '{targetObj.Name}' is not a script component");

            language = ScriptComponentHelper.GetScriptLanguage(targetObj);
        }
        else
        {
            // A null result covers every creation failure, from no proxy being found to an
            // exception while instancing, and all of them are reported with the same message.
            targetObj = CreateNewScriptComponent(doc, language, input.X, input.Y);
            if (targetObj == null)
                return McpToolHelper.Error($"Could not create a {language} script component. " +
                    "The script component plugin may not be installed.");
            // isNew chooses between an add action and a generic object action in the undo record
            // below, and is also returned so the caller can tell a new component from an update.
            isNew = true;
        }

        // ── Record undo ───────────────────────────────────────────

        // A new component's record removes it again; an updated one's puts back its former state.
        doc.UndoUtil.RecordEvent(new GH_UndoRecord("MCP: Create/Update Script",
            isNew ? new GH_AddObjectAction(targetObj) : (IGH_UndoAction)new GH_GenericObjectAction(targetObj)));

        // ── Apply properties ──────────────────────────────────────

        if (!string.IsNullOrEmpty(input.Nickname))
            targetObj.NickName = input.Nickname;

        // Track type hint warnings so we can report them
        var typeHintWarnings = new List<string>();

        // Configure custom input/output parameters (for existing and new script components)
        if (targetObj is IGH_Component comp)
        {
            // Each side is configured only when definitions are given; a missing or empty list
            // leaves that side's parameters as they are. Inputs are configured before outputs, and
            // both before code injection, so the re-solve below runs against the updated
            // parameters.
            if (input.Inputs is { Count: > 0 })
                ConfigureParameters(comp, input.Inputs, true, typeHintWarnings);
            if (input.Outputs is { Count: > 0 })
                ConfigureParameters(comp, input.Outputs, false, typeHintWarnings);
        }

        // ── Inject code ───────────────────────────────────────────

        if (!ScriptComponentHelper.InjectCode(targetObj, input.Code))
            return McpToolHelper.Error($"Failed to inject code into '{targetObj.Name}'. " +
                "The script component type may not support programmatic code injection.");

        // Force re-solve so runtime errors/messages appear
        targetObj.ExpireSolution(false);
        // ExpireSolution(false) only marks the component. The document solution is forced only for
        // active objects, and any exception from it is logged and swallowed, so the result is
        // still built from whatever messages the component then holds.
        if (targetObj is IGH_ActiveObject)
        {
            try
            {
                doc.NewSolution(true);
            }
            catch (Exception ex)
            {
                BedrockLog.Debug($"CreateScriptTool: NewSolution exception: {ex.Message}");
            }
        }

        // ── Collect results ───────────────────────────────────────

        var errors = ScriptComponentHelper.GetRuntimeErrors(targetObj);
        var warnings = ScriptComponentHelper.GetRuntimeWarnings(targetObj);

        // success is true exactly when no runtime errors were collected; warnings and type-hint
        // warnings do not affect it. Each of the three lists is added under its key only when it
        // is non-empty.
        var result = new Dictionary<string, object?>
        {
            ["instanceGuid"] = targetObj.InstanceGuid.ToString(),
            ["language"] = language,
            ["isNew"] = isNew,
            ["codeLength"] = input.Code.Length,
            ["success"] = errors.Count == 0,
        };

        if (errors.Count > 0)
            result["errors"] = errors;
        if (warnings.Count > 0)
            result["warnings"] = warnings;
        if (typeHintWarnings.Count > 0)
            result["typeHintWarnings"] = typeHintWarnings;

        // Add parameter info so the AI knows exact variable names to use
        if (targetObj is IGH_Component scriptComp)
        {
            // Each name is the NickName, falling back to Name only when NickName is null.
            var inputVarNames = scriptComp.Params.Input.Select((p, i) => new
            {
                index = i,
                name = p.NickName ?? p.Name,
                typeHint = p.TypeName,
            }).ToList();

            // Only index 0 can be flagged reserved, and only when its name is 'out' in any case.
            // Example: outputs [out, A] give isReserved true for out at index 0 and false for A at
            // index 1.
            var outputVarNames = scriptComp.Params.Output.Select((p, i) => new
            {
                index = i,
                name = p.NickName ?? p.Name,
                typeHint = p.TypeName,
                isReserved = i == 0 && string.Equals(p.NickName ?? p.Name, "out", StringComparison.OrdinalIgnoreCase),
            }).ToList();

            result["inputs"] = inputVarNames;
            result["outputs"] = outputVarNames;

            // Provide a concise guide to the script's variables
            result["scriptVariableGuide"] = BuildScriptVariableGuide(scriptComp, language);
        }

        // The hint text depends only on whether errors occurred; the reminder after it is added in
        // every case.
        if (errors.Count > 0)
        {
            result["hint"] = "Fix the errors in the code and call create_script again with " +
                "the same componentId to update the script. Also consider: could this operation " +
                "be achieved with native Grasshopper components instead? Use find_component_type " +
                "to check before iterating on script code.";
        }
        else
        {
            result["hint"] = "IMPORTANT: The first output (index 0, typically named 'out') is a " +
                "reserved log/print sink. Use Print() or RhinoApp.WriteLine() to write to it. " +
                "Custom-named outputs are assignable variables starting from the SECOND output (index 1+). " +
                "Assign values using the output variable name directly (e.g. 'A = myValue;').";
        }

        result["reminder"] = "Scripts are harder to maintain and share than native components. " +
            "If this script performs math, list operations, geometry creation, or data tree " +
            "manipulation, consider replacing it with native components using edit_graph.";

        return McpToolHelper.Json(result);
    }

    /// <summary>
    /// Any language other than "C#" (in any case, as ResolveScriptComponentGuid reads it) gets the
    /// Python-style guide.
    /// </summary>
    private static string BuildScriptVariableGuide(IGH_Component comp, string language)
    {
        var lines = new List<string>();

        // Example for C# with input x of type double and outputs out and A: the lines are the
        // title, '// Inputs available as variables:', '//   x (double)', '// Outputs to assign:',
        // then out at index 0 marked as the reserved print sink, then '[index 1] A (its TypeName)
        // — assign: A = ...;'.
        if (string.Equals(language, "C#", StringComparison.OrdinalIgnoreCase))
        {
            lines.Add("// === C# Script Variable Guide ===");
            // The inputs block is left out when there are no inputs, but the outputs heading is
            // always written, even when there are no outputs.
            if (comp.Params.Input.Count > 0)
            {
                lines.Add("// Inputs available as variables:");
                foreach (var p in comp.Params.Input)
                    lines.Add($"//   {p.NickName ?? p.Name} ({p.TypeName})");
            }
            lines.Add("// Outputs to assign:");
            for (int i = 0; i < comp.Params.Output.Count; i++)
            {
                var p = comp.Params.Output[i];
                var nick = p.NickName ?? p.Name;
                // Uses the same reserved test as the result's isReserved flag, so the guide and
                // the result agree on which output is the print sink.
                if (i == 0 && string.Equals(nick, "out", StringComparison.OrdinalIgnoreCase))
                    lines.Add($"//   [index {i}] {nick} — RESERVED log/print sink (use Print())");
                else
                    lines.Add($"//   [index {i}] {nick} ({p.TypeName}) — assign: {nick} = ...;");
            }
        }
        else // Python
        {
            // Mirrors the C# branch with '#' comments, print() for the sink, and no trailing
            // semicolon in the assignment.
            lines.Add("# === Python Script Variable Guide ===");
            if (comp.Params.Input.Count > 0)
            {
                lines.Add("# Inputs available as variables:");
                foreach (var p in comp.Params.Input)
                    lines.Add($"#   {p.NickName ?? p.Name} ({p.TypeName})");
            }
            lines.Add("# Outputs to assign:");
            for (int i = 0; i < comp.Params.Output.Count; i++)
            {
                var p = comp.Params.Output[i];
                var nick = p.NickName ?? p.Name;
                if (i == 0 && string.Equals(nick, "out", StringComparison.OrdinalIgnoreCase))
                    lines.Add($"#   [index {i}] {nick} — RESERVED log/print sink (use print())");
                else
                    lines.Add($"#   [index {i}] {nick} ({p.TypeName}) — assign: {nick} = ...");
            }
        }

        // Lines are joined with a bare newline and no trailing one.
        return string.Join("\n", lines);
    }

    /// <summary>
    /// Creates a new script component of the specified language on the canvas.
    /// </summary>
    private static IGH_DocumentObject? CreateNewScriptComponent(
        GH_Document doc, string language, float? x, float? y)
    {
        // The lookup order is the component name ('Python' or 'C# Script'), then this primary
        // GUID, then the fixed fallback GUIDs; the first proxy found is used.
        var guid = ResolveScriptComponentGuid(language);
        if (guid == Guid.Empty)
            return null;

        // Try resolving by name first
        var proxy = Instances.ComponentServer.FindObjectByName(
            string.Equals(language, "Python", StringComparison.OrdinalIgnoreCase) ? "Python" : "C# Script", true, true);

        // Fallback to GUID-based lookup
        if (proxy == null)
            proxy = Instances.ComponentServer.EmitObjectProxy(guid);

        // Fallback: try other known GUIDs
        if (proxy == null)
        {
            // Each list is tried in order, and the loop stops at the first GUID for which the
            // component server emits a proxy.
            var fallbackGuids = string.Equals(language, "Python", StringComparison.OrdinalIgnoreCase)
                ? new[] { "719467e6-7cf5-4848-99b0-c5dd57e5442c", "410755b1-224a-4c1e-a407-bf32fb45ea7e" }
                : new[] { "975e0a2a-6c2f-4f12-8f0a-fa0d88dc2b13", "c388b643-1846-4500-9c52-42ba5cf23f21" };

            foreach (var fbId in fallbackGuids)
            {
                if (Guid.TryParse(fbId, out var fbGuid))
                {
                    proxy = Instances.ComponentServer.EmitObjectProxy(fbGuid);
                    if (proxy != null) break;
                }
            }
        }

        // If all three routes fail, null reaches Execute, which reports that the component could
        // not be created.
        if (proxy == null)
            return null;

        // Default position — prefer to the right of any selected objects
        float px = x ?? 200f, py = y ?? 200f;
        // A missing coordinate on either axis triggers placement from the selection, but only the
        // missing coordinates are overwritten. Example: selected bounds with right edges 300 and
        // 450 and vertical centres 100 and 200 give px = 450 + 80 = 530 and py = (100 + 200) / 2 =
        // 150. With nothing selected, the 200, 200 defaults stay.
        if (!x.HasValue || !y.HasValue)
        {
            var selected = doc.SelectedObjects();
            if (selected != null && selected.Count > 0)
            {
                // Starts at float.MinValue so the first bound's Right always replaces it.
                var maxRight = float.MinValue;
                var sumY = 0f;
                foreach (var obj in selected)
                {
                    if (obj.Attributes is { } attr)
                    {
                        var b = attr.Bounds;
                        if (b.Right > maxRight) maxRight = b.Right;
                        sumY += b.Y + b.Height / 2;
                    }
                }
                sumY /= selected.Count;

                if (!x.HasValue) px = maxRight + 80f;
                if (!y.HasValue) py = sumY;
            }
        }

        try
        {
            // CreateAttributes runs before AddObject, so the object has attributes by the time its
            // Pivot is assigned below.
            var instance = proxy.CreateInstance();
            if (instance == null)
                return null;

            instance.CreateAttributes();
            doc.AddObject(instance, false);

            // Set pivot after AddObject
            instance.Attributes.Pivot = new PointF(px, py);
            // ExpireLayout makes the attributes recompute their bounds around the new pivot.
            instance.Attributes.ExpireLayout();

            return instance;
        }
        catch (Exception ex)
        {
            // Any exception while instancing, adding or placing is logged and turned into null.
            BedrockLog.Debug($"CreateScriptTool: Failed to create component: {ex.Message}");
            return null;
        }
    }

    private static Guid ResolveScriptComponentGuid(string language)
    {
        // A null language fails this comparison through the null-conditional and falls into the C#
        // branch. ToUpperInvariant makes the match case-insensitive, in line with the
        // OrdinalIgnoreCase test used for the name lookup.
        if (language?.ToUpperInvariant() == "PYTHON")
        {
            // Python script component
            if (Guid.TryParse("719467e6-7cf5-4848-99b0-c5dd57e5442c", out var pyGuid))
                return pyGuid;
        }
        else
        {
            // C# Script component
            if (Guid.TryParse("975e0a2a-6c2f-4f12-8f0a-fa0d88dc2b13", out var csGuid))
                return csGuid;
        }

        return Guid.Empty;
    }

    /// <summary>
    /// Configures custom input/output parameters on a script component.
    /// This method handles:
    /// - Setting names/nicknames on existing placeholder parameters
    /// - Setting TypeHint
    /// - Setting Access level (inputs only)
    /// - Adding new parameters when the list extends beyond existing ones
    /// </summary>
    private static void ConfigureParameters(
        IGH_Component comp,
        List<ScriptParameterDef> paramDefs,
        bool isInput,
        List<string> typeHintWarnings)
    {
        // Definitions are matched to existing parameters by position, not by name; entries beyond
        // the current count become new parameters. Output definitions start after a reserved 'out'
        // sink at index 0, as the tool's description says.
        var pm = comp.Params;
        var existingParams = isInput ? pm.Input : pm.Output;
        // first is 1 only for outputs whose index 0 is named 'out'; inputs always start at 0.
        // Example: outputs [out, a] with definitions [A, B] give first = 1, so A renames index 1,
        // while B, at 1 + 1 = 2, is not below the count of 2 and is added.
        var first = !isInput && existingParams.Count > 0 &&
            string.Equals(existingParams[0].NickName ?? existingParams[0].Name, "out", StringComparison.OrdinalIgnoreCase) ? 1 : 0;

        // OnParametersChanged is called once after the whole loop, not once per parameter.
        for (int i = 0; i < paramDefs.Count; i++)
        {
            var def = paramDefs[i];
            // A nameless definition is skipped but still takes up its position, so the parameter
            // in that slot keeps its old name and settings.
            if (string.IsNullOrEmpty(def.Name))
                continue;

            if (first + i < existingParams.Count)
            {
                // ── Update existing parameter ──────────────
                var param = existingParams[first + i];
                // Both NickName and Name take the definition's name, so the result's name field,
                // which prefers NickName, shows it.
                param.NickName = def.Name;
                param.Name = def.Name;

                // Apply type hint — detect failures explicitly
                if (!string.IsNullOrEmpty(def.TypeHint))
                {
                    var hintApplied = TrySetTypeHint(param, def.TypeHint);
                    // A false result, whether no route matched or one threw, adds one warning
                    // naming the parameter and its side.
                    if (!hintApplied)
                    {
                        typeHintWarnings.Add(
                            $"typeHint '{def.TypeHint}' could not be applied to {(isInput ? "input" : "output")} '{def.Name}'. " +
                            $"The parameter will use Generic Data. This script component type may not support type hints on " +
                            $"{(isInput ? "inputs" : "outputs")}.");
                    }
                }

                // Apply access level (inputs only)
                if (isInput && !string.IsNullOrEmpty(def.Access))
                    TrySetAccess(param, def.Access);
            }
            else
            {
                // ── Add new parameter ──────────────────────
                TryAddParameter(comp, def, isInput);
            }
        }

        // Notify the component of parameter changes
        pm.OnParametersChanged();
    }

    // ── Type Hints ──────────────────────────────────────────────

    /// <summary>
    /// Sets the type hint on a parameter. Attempts, in order:
    ///   Select(string) on the TypeHints collection
    ///   Select(Type) via ResolveTypeFromHint
    ///   Selecting a hint by its Name/TypeName
    ///   Setting the TypeHint property from a matching entry of Hints
    ///   Setting SelectedHint to a known index
    /// Returns true if the hint was successfully applied.
    /// </summary>
    private static bool TrySetTypeHint(IGH_Param param, string typeHint)
    {
        // A single try wraps every route, so an exception in any of them, including one thrown
        // from an invoked Select, ends the whole attempt with false and the later routes are not
        // tried.
        try
        {
            // For script component parameters, TypeHints is on IScriptComponentParam
            var typeHintsProp = param.GetType().GetProperty("TypeHints",
                BindingFlags.Public | BindingFlags.Instance);

            if (typeHintsProp != null)
            {
                var hintsObj = typeHintsProp.GetValue(param);
                if (hintsObj != null)
                {
                    // Try to call Select(string) on the hints collection
                    var selectMethod = hintsObj.GetType().GetMethod("Select",
                        BindingFlags.Public | BindingFlags.Instance,
                        null, new[] { typeof(string) }, null);

                    // Finding Select(string) counts as success as soon as it is invoked without
                    // throwing; its return value is not inspected.
                    if (selectMethod != null)
                    {
                        selectMethod.Invoke(hintsObj, new object[] { typeHint });
                        return true;
                    }

                    // Try resolving the type name first, then selecting
                    var resolvedType = ResolveTypeFromHint(typeHint);
                    // Reached only when no Select(string) exists. The text must map to a CLR type
                    // through ResolveTypeFromHint, and a Select(Type) overload must exist.
                    if (resolvedType != null)
                    {
                        selectMethod = hintsObj.GetType().GetMethod("Select",
                            BindingFlags.Public | BindingFlags.Instance,
                            null, new[] { typeof(Type) }, null);
                        if (selectMethod != null)
                        {
                            selectMethod.Invoke(hintsObj, new object[] { resolvedType });
                            return true;
                        }
                    }

                    // Fallback: iterate hints and find by name
                    if (TrySelectHintByName(hintsObj, typeHint))
                        return true;
                }
            }

            // Fallback: try setting TypeHint property directly
            // with a matching hint object from the Hints collection.
            var typeHintProp = param.GetType().GetProperty("TypeHint",
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            // TypeHint, Hints and SelectedHint are looked up including non-public members, unlike
            // TypeHints above, which must be public.
            if (typeHintProp != null && typeHintProp.CanWrite)
            {
                var hintsProp = param.GetType().GetProperty("Hints",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);

                if (hintsProp != null)
                {
                    var hints = hintsProp.GetValue(param) as System.Collections.IEnumerable;
                    if (hints != null)
                    {
                        foreach (var hint in hints)
                        {
                            // Matching here uses TypeName and falls back to ToString(); the first
                            // case-insensitive match is assigned directly to TypeHint.
                            var hintName = hint?.GetType().GetProperty("TypeName")
                                ?.GetValue(hint)?.ToString();
                            if (hintName == null)
                                hintName = hint?.ToString();
                            if (string.Equals(hintName, typeHint, StringComparison.OrdinalIgnoreCase))
                            {
                                typeHintProp.SetValue(param, hint);
                                return true;
                            }
                        }
                    }
                }
            }

            // Second fallback: try SelectedHint if it exists
            var selectedHintProp = param.GetType().GetProperty("SelectedHint",
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            // Only an int SelectedHint qualifies. The index comes from ResolveHintIndex, and its
            // -1 for an unknown name leaves this route unused.
            if (selectedHintProp != null && selectedHintProp.CanWrite &&
                selectedHintProp.PropertyType == typeof(int))
            {
                int hintIndex = ResolveHintIndex(typeHint);
                if (hintIndex >= 0)
                {
                    selectedHintProp.SetValue(param, hintIndex);
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            BedrockLog.Debug($"CreateScriptTool: TrySetTypeHint failed: {ex.Message}");
        }
        // Reached when no route applied the hint, whether none matched or one threw.
        return false;
    }

    /// <summary>
    /// Iterates the hints collection and selects the first hint whose
    /// Name (or TypeName) property matches the given typeHint (case-insensitive).
    /// Returns true if a match was found and selected.
    /// </summary>
    private static bool TrySelectHintByName(object hints, string typeHint)
    {
        try
        {
            if (hints is System.Collections.IEnumerable enumerable)
            {
                foreach (var hint in enumerable)
                {
                    // Name is read first, and TypeName only when Name is missing or null.
                    var hintName = hint?.GetType().GetProperty("Name")?.GetValue(hint)?.ToString();
                    if (hintName == null)
                        hintName = hint?.GetType().GetProperty("TypeName")?.GetValue(hint)?.ToString();

                    if (string.Equals(hintName, typeHint, StringComparison.OrdinalIgnoreCase))
                    {
                        // Select is looked up with the hint's runtime type as its only parameter
                        // type; if no such overload exists, the loop goes on to later hints that
                        // may also match.
                        var selectMethod = hints.GetType().GetMethod("Select",
                            BindingFlags.Public | BindingFlags.Instance,
                            null, new[] { hint.GetType() }, null);

                        if (selectMethod != null)
                        {
                            selectMethod.Invoke(hints, new[] { hint });
                            return true;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            BedrockLog.Debug($"CreateScriptTool: TrySelectHintByName failed: {ex.Message}");
        }
        return false;
    }

    /// <summary>
    /// Resolves a numeric index for SelectedHint based on human-readable hint.
    /// </summary>
    private static int ResolveHintIndex(string typeHint)
    {
        // Names are matched after invariant lower-casing. A null hint reaches the discard arm and
        // gives -1, as does any unlisted name. Several spellings share one index, e.g. 'float',
        // 'number' and 'double'.
        return typeHint?.ToLowerInvariant() switch
        {
            "dynamic" or "goo" => 0,
            "boolean" or "bool" => 1,
            "integer" or "int" => 2,
            "double" or "number" or "float" => 3,
            "complex" => 4,
            "text" or "string" => 5,
            "datetime" => 6,
            "colour" or "color" => 7,
            "point3d" or "point" => 8,
            "vector" or "vector3d" => 9,
            "plane" => 10,
            "domain" or "interval" => 11,
            "uv" or "interval2d" => 12,
            "box" => 14,
            "transform" => 15,
            "line" => 16,
            "circle" => 17,
            "arc" => 18,
            "curve" => 19,
            "surface" => 20,
            "brep" => 21,
            "mesh" => 22,
            "guid" => 24,
            _ => -1,
        };
    }

    /// <summary>
    /// Maps a human-readable type hint to a CLR Type for type hint resolution.
    /// </summary>
    private static Type? ResolveTypeFromHint(string? hint)
    {
        if (string.IsNullOrEmpty(hint))
            return null;

        // Unlisted names go to Type.GetType with throwing off and case ignored, so a full name
        // such as 'System.Int64' still resolves, while an unknown name yields null.
        return hint.ToLowerInvariant() switch
        {
            "double" or "number" or "float" => typeof(double),
            "int" or "integer" => typeof(int),
            "boolean" or "bool" => typeof(bool),
            "string" or "text" => typeof(string),
            "point" or "point3d" => typeof(Rhino.Geometry.Point3d),
            "vector" or "vector3d" => typeof(Rhino.Geometry.Vector3d),
            "curve" => typeof(Rhino.Geometry.Curve),
            "brep" => typeof(Rhino.Geometry.Brep),
            "mesh" => typeof(Rhino.Geometry.Mesh),
            "plane" => typeof(Rhino.Geometry.Plane),
            "line" => typeof(Rhino.Geometry.Line),
            "surface" => typeof(Rhino.Geometry.Surface),
            "guid" => typeof(Guid),
            "colour" or "color" => typeof(Color),
            _ => Type.GetType(hint, false, true),
        };
    }

    // ── Access ──────────────────────────────────────────────────

    private static void TrySetAccess(IGH_Param param, string access)
    {
        try
        {
            // Any unrecognised word, like a null one, falls to the default arm and sets item
            // access.
            switch (access?.ToLowerInvariant())
            {
                case "list":
                    param.Access = GH_ParamAccess.list;
                    break;
                case "tree":
                    param.Access = GH_ParamAccess.tree;
                    // Also enable AllowTreeAccess
                    var allowTreeProp = param.GetType().GetProperty("AllowTreeAccess",
                        BindingFlags.Public | BindingFlags.Instance);
                    // For tree access, Access is set first, then AllowTreeAccess is turned on when
                    // the parameter exposes a writable public property of that name.
                    if (allowTreeProp != null && allowTreeProp.CanWrite)
                        allowTreeProp.SetValue(param, true);
                    break;
                case "item":
                default:
                    param.Access = GH_ParamAccess.item;
                    break;
            }
        }
        catch (Exception ex)
        {
            BedrockLog.Debug($"CreateScriptTool: TrySetAccess failed: {ex.Message}");
        }
    }

    // ── Add New Parameter ───────────────────────────────────────

    private static void TryAddParameter(IGH_Component comp, ScriptParameterDef def, bool isInput)
    {
        try
        {
            // For script components, we need to create a new parameter via IGH_VariableParameterComponent
            if (comp is not IGH_VariableParameterComponent varComp)
                return;

            // Components without variable parameters return before this point, so their extra
            // definitions are dropped without a warning. Passing the current count as the index
            // appends the new parameter at the end of its side.
            IGH_Param? newParam;
            if (isInput)
            {
                // CreateParameter with index = Input.Count
                newParam = varComp.CreateParameter(GH_ParameterSide.Input, comp.Params.Input.Count);
            }
            else
            {
                newParam = varComp.CreateParameter(GH_ParameterSide.Output, comp.Params.Output.Count);
            }

            if (newParam == null)
                return;

            // Configure name, nickname, type hint, and access
            newParam.Name = def.Name;
            newParam.NickName = def.Name;

            // Name and nickname are set before registration; the type hint and access are applied
            // after it, and VariableParameterMaintenance runs last.
            if (isInput)
                comp.Params.RegisterInputParam(newParam);
            else
                comp.Params.RegisterOutputParam(newParam);

            // Apply type hint + access
            if (!string.IsNullOrEmpty(def.TypeHint))
                TrySetTypeHint(newParam, def.TypeHint);
            if (isInput && !string.IsNullOrEmpty(def.Access))
                TrySetAccess(newParam, def.Access);

            // Let the component adjust indices
            varComp.VariableParameterMaintenance();
        }
        catch (Exception ex)
        {
            BedrockLog.Debug($"CreateScriptTool: TryAddParameter '{def.Name}' failed: {ex.Message}");
        }
    }
}
