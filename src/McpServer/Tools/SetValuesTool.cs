/*
 * Sets values on Grasshopper canvas objects from a batch of operations, choosing how to write each
 * value from the target object's runtime type. Execute resolves each operation to an instance GUID
 * through ResolveComponentId, then hands it to ExecuteSingle. ExecuteSingle records an undo event
 * and then checks the object's type in a fixed order, from parameter modifiers to the generic
 * parameter fallback, handing it to the matching TrySet helper. Every result, success or error, is
 * folded into one JSON summary, so a failing operation never stops the ones after it. The two
 * static tables are only read: KnownFunctions by the expression variable parser and GraphClassMap
 * by the graph mapper setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Drawing;
using System.Reflection;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Rhino.Geometry;

namespace Bedrock.McpServer.Tools
{
    /// <summary>
    /// Sets values on one or more Grasshopper components in a single operation.
    /// Each item supports:
    ///   componentId OR componentNickname, value, min/max (sliders), decimalPlaces (sliders),
    ///   multiline (panels), targetParameterName (param modifiers).
    /// </summary>
    internal class SetValuesTool : McpToolBase<SetValuesInput>
    {
        /// <summary>
        /// Identifiers that ParseExpressionVariables skips, so they never become expression inputs.
        /// Matching ignores case, so a variable written as "e" or "pi" is also skipped and gets no
        /// input of its own.
        /// </summary>
        private static readonly HashSet<string> KnownFunctions = new(StringComparer.OrdinalIgnoreCase)
        {
            "Pi", "E", "Abs", "Sin", "Cos", "Tan", "ASin", "ACos", "ATan", "Log", "Ln", "Exp", "Sqrt", "Pow", "Round", "Floor", "Ceiling", "Integer", "Sign", "Deg", "Rad", "Cot", "Sec", "Csc", "Factorial", "Gamma", "LogGamma", "Erf", "Erfc", "Format", "Length", "Item", "If", "Min", "Max", "Sum", "Average"
        };

        /// <summary>
        /// Maps graph type names to class names, which TrySetGraphMapper looks up under the
        /// Grasshopper.Kernel.Graphs namespace. Keys match regardless of case. The keys are also
        /// listed in the unknown-type error, so a new entry here is advertised to callers
        /// automatically.
        /// </summary>
        private static readonly Dictionary<string, string> GraphClassMap = new(StringComparer.OrdinalIgnoreCase)
        {
            { "Bezier", "GH_BezierGraph" },
            { "Conic", "GH_ConicGraph" },
            { "Gaussian", "GH_GaussianGraph" },
            { "Linear", "GH_LinearGraph" },
            { "Parabola", "GH_ParabolaGraph" },
            { "Perlin", "GH_PerlinGraph" },
            { "Power", "GH_PowerGraph" },
            { "Sinc", "GH_SincGraph" },
            { "Sine", "GH_SineGraph" },
            { "SineSummation", "GH_SineSumGraph" },
            { "SquareRoot", "GH_SquareRootGraph" }
        };

        public override string Name => "set_values";

        /// <summary>
        /// The value formats listed here are the ones the parsers below accept; keep the two in
        /// step when either changes.
        /// </summary>
        public override string Description =>
            "Sets values on one or more Grasshopper components in a single call. Each item in the 'operations' array specifies a component and the value to set (componentId or componentNickname, value, min?, max?, decimalPlaces?, multiline?, targetParameterName?). You can identify components by componentId (GUID) or componentNickname (matches NickName on canvas). Value format depends on component type:\n" +
            "• Slider: numeric string, optional min/max/decimalPlaces — {\"componentId\":\"<guid>\",\"value\":\"5.0\",\"min\":0,\"max\":10}\n" +
            "• Panel: text string — {\"componentId\":\"<guid>\",\"value\":\"Hello\"}\n" +
            "• Toggle: \"true\" or \"false\"\n" +
            "• Colour Swatch: hex \"#FF0000\"\n" +
            "• Expression: math expression \"x+y*2\"\n" +
            "• Construct Point / Point param: JSON {\"X\":1,\"Y\":2,\"Z\":3} or string '{1,2,3}'\n" +
            "• Graph Mapper: graph type name ('Bezier', 'Linear', 'Sine', etc.)\n" +
            "• Parameter modifiers (via targetParameterName): {\"mapping\":\"graft\"}, {\"simplify\":true}, {\"reverse\":true}\n" +
            "• Script components: source code string (use create_script for full control over inputs/outputs)\n" +
            "Example: {\"operations\":[{\"componentId\":\"<guid1>\",\"value\":\"5.0\",\"min\":0,\"max\":10},{\"componentId\":\"<guid2>\",\"value\":\"Hello\"},{\"componentId\":\"<guid3>\",\"value\":\"true\"}]}";

        /// <summary>
        /// Only "operations" is required, and the item shape is given only as description text, so
        /// items with no value or no identifier still reach Execute and are handled there.
        /// </summary>
        public override McpInputSchema InputSchema => new McpInputSchema
        {
            Properties =
            {
                ["operations"] = new McpPropertySchema
                {
                    Type = "array",
                    Description = "Array of value-setting operations.",
                    Items = new()
                    {
                        Type = "object",
                        Description = "{ componentId?: string, componentNickname?: string, value: string|number, min?: number, max?: number, decimalPlaces?: integer, multiline?: boolean, targetParameterName?: string }"
                    }
                }
            },
            Required = new() { "operations" }
        };

        /// <summary>
        /// Runs every operation in order, with no transaction across them. Each failure becomes a
        /// labelled string in errors, and each success adds an entry to results.
        /// </summary>
        protected override McpToolCallResult Execute(SetValuesInput input)
        {
            // An absent or empty array is reported as an error rather than as an empty success.
            if (input.Operations == null || input.Operations.Count == 0)
            {
                return McpToolHelper.Error("Missing 'operations' array");
            }

            // Example: three operations where one nickname is not on the canvas give succeeded =
            // 2, total = 3, two results and one error, because total counts unresolved operations
            // too.
            var results = new List<object>();
            var successCount = 0;
            var errors = new List<string>();

            foreach (var op in input.Operations)
            {
                // Returns null when neither identifier leads to an object. An id that parses as a
                // GUID is passed on unchecked, so a GUID that is not in the document fails later
                // in ExecuteSingle with "Component not found".
                var resolvedId = ResolveComponentId(op.ComponentId, op.ComponentNickname);
                if (resolvedId == null)
                {
                    // The nickname is preferred for the label. With both identifiers empty the
                    // label is empty, and the message reads "[]: ...".
                    var label = !string.IsNullOrEmpty(op.ComponentNickname) ? op.ComponentNickname : op.ComponentId;
                    errors.Add($"[{label}]: Could not resolve component. Provide a valid componentId (GUID) or componentNickname.");
                    continue;
                }

                // Repacks the batch item into the single-operation shape, swapping a nickname for
                // the resolved GUID string so that ExecuteSingle only deals with GUIDs.
                var singleInput = new SetValueInput
                {
                    ComponentId = resolvedId,
                    Value = op.Value,
                    Min = op.Min,
                    Max = op.Max,
                    DecimalPlaces = op.DecimalPlaces,
                    Multiline = op.Multiline,
                    TargetParameterName = op.TargetParameterName
                };

                var singleResult = ExecuteSingle(singleInput);

                if (singleResult.IsError)
                {
                    // Only the first content entry is used as the error text; a result with no
                    // content is reported as "Unknown error".
                    var errorText = singleResult.Content.Count > 0 ? singleResult.Content[0].Text : "Unknown error";
                    var label = !string.IsNullOrEmpty(op.ComponentNickname) ? op.ComponentNickname : op.ComponentId;
                    errors.Add($"[{label}]: {errorText}");
                }
                else
                {
                    successCount++;
                    results.Add(new { componentId = resolvedId, message = singleResult.Content.Count > 0 ? singleResult.Content[0].Text : "ok" });
                }
            }

            // Return combined result
            return McpToolHelper.Json(new
            {
                succeeded = successCount,
                total = input.Operations.Count,
                results,
                errors = errors.Count > 0 ? errors : null
            });
        }

        /// <summary>
        /// Resolves a component identifier: tries GUID first, then falls back to NickName matching on the active canvas.
        /// </summary>
        private static string? ResolveComponentId(string? componentId, string? componentNickname)
        {
            // If a valid GUID was provided, use it directly
            if (!string.IsNullOrEmpty(componentId) && Guid.TryParse(componentId, out _))
            {
                // Returned as given, even when no object with this GUID exists.
                return componentId;
            }

            // Determine which name to search for
            var searchName = !string.IsNullOrEmpty(componentNickname) ? componentNickname : componentId;
            // The nickname takes priority. When only a non-GUID componentId is given, it is used
            // as a nickname, so callers that put a name in componentId still resolve.
            if (string.IsNullOrEmpty(searchName))
            {
                return null;
            }

            // Search the active canvas document for a component with matching NickName
            var doc = Instances.ActiveCanvas?.Document;
            if (doc == null)
            {
                return null;
            }

            // The first match in document order wins and case is ignored, so with duplicate
            // nicknames only one object can be reached by name; pass a GUID to pick another.
            foreach (var obj in doc.Objects)
            {
                if (string.Equals(obj.NickName, searchName, StringComparison.OrdinalIgnoreCase))
                {
                    return obj.InstanceGuid.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Handles one resolved operation. Order matters: the parameter modifier check runs first,
        /// then the exact-type handlers, then the name-based component checks, and the generic
        /// IGH_Param branch comes last so that the more specific param types are handled before it.
        /// </summary>
        private static McpToolCallResult ExecuteSingle(SetValueInput input)
        {
            var valueStr = input.Value;

            // Validate GUID
            if (!Guid.TryParse(input.ComponentId, out var guid))
            {
                // When called from Execute this never fails, since ResolveComponentId only returns
                // strings that parse as GUIDs.
                return McpToolHelper.Error("Invalid componentId GUID");
            }

            var doc = Instances.ActiveCanvas?.Document;
            if (doc == null)
            {
                return McpToolHelper.Error("No active Grasshopper document");
            }

            var obj = doc.FindObject(guid, true);
            if (obj == null)
            {
                return McpToolHelper.Error($"Component not found: {input.ComponentId}");
            }

            // The undo event is recorded before the component type is known, so an operation that
            // later fails on parsing still leaves an undo entry. It holds the object's state and the
            // wires of its inputs, which the point setters remove.
            var undo = new GH_UndoRecord("MCP: Set Value", new GH_GenericObjectAction(obj));
            // Picks which params get a wire snapshot: every input of a component, the object
            // itself when it is a standalone param, and none otherwise.
            var wired = obj is IGH_Component c ? c.Params.Input : obj is IGH_Param self ? new List<IGH_Param> { self } : new List<IGH_Param>();
            foreach (var p in wired)
                undo.AddAction(new GH_WireAction(p));
            doc.UndoUtil.RecordEvent(undo);

            // Check if this is a parameter modifier request
            if (IsParameterModifiersRequest(obj, valueStr, input.TargetParameterName))
            {
                // Because this runs before the typed handlers, a param given modifier JSON has its
                // flags changed instead of storing the JSON text as data.
                return TrySetParameterModifiers(obj, valueStr, input.TargetParameterName);
            }

            // Handle Number Slider components
            if (obj is GH_NumberSlider slider)
            {
                // Invariant culture with NumberStyles.Any reads '.' as the decimal point and ','
                // as a group separator, so "5,5" becomes 55 rather than 5.5.
                if (!decimal.TryParse(valueStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var newValue))
                {
                    return McpToolHelper.Error($"Cannot parse '{valueStr}' as a number for slider");
                }

                // Set decimal places first (affects display)
                if (input.DecimalPlaces.HasValue)
                {
                    slider.Slider.DecimalPlaces = input.DecimalPlaces.Value;
                }

                // Apply min/max if provided
                if (input.Min.HasValue)
                {
                    // Min and max are applied before clamping, so the value is checked against the
                    // new range. Both arrive as double and are cast to decimal.
                    slider.Slider.Minimum = (decimal)input.Min.Value;
                }

                if (input.Max.HasValue)
                {
                    slider.Slider.Maximum = (decimal)input.Max.Value;
                }

                // Clamp to current range
                if (newValue < slider.Slider.Minimum) newValue = slider.Slider.Minimum;
                if (newValue > slider.Slider.Maximum) newValue = slider.Slider.Maximum;

                // Example: with min 0, max 10 and value "15", newValue is clamped to 10 above, and
                // 10 is both set here and reported back.
                slider.SetSliderValue(newValue);
                slider.Attributes.ExpireLayout();
                // ExpireLayout redraws the object on the canvas, and ExpireSolution(true)
                // recomputes everything downstream; the same pair follows every setter below.
                slider.ExpireSolution(true);

                return McpToolHelper.Json(new { success = true, type = "slider", value = newValue });
            }

            // Handle Panel components
            if (obj is GH_Panel panel)
            {
                // A null value is stored as empty text, which clears the panel.
                panel.UserText = valueStr ?? string.Empty;

                // An explicit multiline flag wins. Without one, a newline in the text turns
                // multiline on but nothing here turns it off, so an existing multiline setting
                // stays.
                if (input.Multiline.HasValue)
                {
                    panel.Properties.Multiline = input.Multiline.Value;
                }
                else if (valueStr != null && valueStr.Contains("\n"))
                {
                    // Auto-enable multiline if the value contains newlines
                    panel.Properties.Multiline = true;
                }

                panel.Attributes.ExpireLayout();
                panel.ExpireSolution(true);

                return McpToolHelper.Json(new { success = true, type = "panel", value = valueStr, multiline = panel.Properties.Multiline });
            }

            // Handle Boolean Toggle components
            if (obj is GH_BooleanToggle toggle)
            {
                // Only "true" or "yes" (any case) or exactly "1" give true. Any other string,
                // including null or "on", sets the toggle to false and still reports success.
                var boolValue = valueStr?.ToLowerInvariant() == "true" ||
                                valueStr == "1" ||
                                valueStr?.ToLowerInvariant() == "yes";

                toggle.Value = boolValue;
                toggle.Attributes.ExpireLayout();
                toggle.ExpireSolution(true);

                return McpToolHelper.Json(new { success = true, type = "toggle", value = boolValue });
            }

            // Handle Colour Swatch components
            if (obj is GH_ColourSwatch swatch)
            {
                // Try parsing colour from various formats
                if (TryParseColour(valueStr, out var colour))
                {
                    // The response echoes the input string as given, not a normalised form of the
                    // colour.
                    swatch.SwatchColour = colour;
                    swatch.Attributes.ExpireLayout();
                    swatch.ExpireSolution(true);
                    return McpToolHelper.Json(new { success = true, type = "swatch", colour = valueStr });
                }
                return McpToolHelper.Error($"Cannot parse colour: '{valueStr}'. Use hex format '#RRGGBB'.");
            }

            // Script components
            if (ScriptComponentHelper.IsScriptComponent(obj))
            {
                // Script components are checked before the name-based detectors below, so a script
                // object is never treated as an expression, graph mapper or point component.
                return TrySetScriptCode(obj, valueStr);
            }

            // Expression component
            if (IsExpressionComponent(obj))
            {
                return TrySetExpression(obj, valueStr);
            }

            // Graph Mapper component
            if (IsGraphMapper(obj))
            {
                return TrySetGraphMapper(obj, valueStr);
            }

            // Construct Point component (X/Y/Z numeric inputs)
            if (IsConstructPointComponent(obj))
            {
                // The cast cannot give null here, because IsConstructPointComponent only returns
                // true for IGH_Component.
                return TrySetConstructPoint(obj as IGH_Component, valueStr);
            }

            // Point param (persistent data as Point3d)
            if (obj is Param_Point paramPoint)
            {
                // Checked before the generic param branch so that point text is parsed into
                // coordinates instead of being stored as a string.
                return TrySetPointParam(paramPoint, valueStr);
            }

            // Generic: param with string data (IGH_Params)
            if (obj is IGH_Param param)
            {
                try
                {
                    // A generic, Number, Integer, Text or Boolean param, or any other param with
                    // persistent data, keeps the value as its persistent data, so the solution below
                    // collects it; other params get it as volatile data at path {0}, index 0.
                    if (param is GH_PersistentParam<IGH_Goo> generic) generic.SetPersistentData(new GH_String(valueStr));
                    else if (param is GH_PersistentParam<GH_Number> number) number.SetPersistentData(valueStr);
                    else if (param is GH_PersistentParam<GH_Integer> integer) integer.SetPersistentData(valueStr);
                    else if (param is GH_PersistentParam<GH_String> text) text.SetPersistentData(valueStr);
                    else if (param is GH_PersistentParam<GH_Boolean> boolean) boolean.SetPersistentData(valueStr);
                    else if (param.GetType().GetMethod("SetPersistentData", new[] { typeof(object[]) }) is MethodInfo setter) setter.Invoke(param, new object[] { new object[] { valueStr } });
                    else { param.ClearData(); param.AddVolatileData(new Grasshopper.Kernel.Data.GH_Path(0), 0, new GH_String(valueStr)); }
                    param.Attributes?.ExpireLayout();
                    // The value reported is the raw string, even where the param converts it into
                    // another data type.
                    param.ExpireSolution(true);
                    return McpToolHelper.Json(new { success = true, type = "param", value = valueStr });
                }
                catch (Exception ex)
                {
                    return McpToolHelper.Error($"Failed to set value: {ex.Message}");
                }
            }

            // Reached by components that match none of the handlers above, for example an ordinary
            // component with no target parameter name.
            return McpToolHelper.Error($"Don't know how to set a value on '{obj.Name}' ({obj.GetType().Name})");
        }

        /// <summary>
        /// Hands the source text to ScriptComponentHelper and expires the object when injection
        /// succeeds. Empty code is refused rather than clearing the script.
        /// </summary>
        private static McpToolCallResult TrySetScriptCode(IGH_DocumentObject obj, string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return McpToolHelper.Error("Script code cannot be empty");
            }

            // Read before injection so that the response reports the component's language;
            // codeLength counts characters of the submitted text.
            var language = ScriptComponentHelper.GetScriptLanguage(obj);
            var injected = ScriptComponentHelper.InjectCode(obj, code);

            if (!injected)
            {
                return McpToolHelper.Error($"Failed to inject code into '{obj.Name}'. The script component type may not be supported.");
            }

            obj.Attributes.ExpireLayout();
            obj.ExpireSolution(true);

            return McpToolHelper.Json(new { success = true, type = "script", language, codeLength = code.Length });
        }

        /// <summary>
        /// Compares the full type name with StartsWith, so any type whose full name begins with
        /// this prefix matches as well.
        /// </summary>
        private static bool IsExpressionComponent(IGH_DocumentObject obj)
        {
            var typeName = obj?.GetType().FullName;
            return typeName != null && typeName.StartsWith("MathComponents.ExpressionComponents.Component_Expression", StringComparison.Ordinal);
        }

        /// <summary>
        /// Rebuilds the component's inputs so that there is one per variable in the expression,
        /// then writes the text through a public Expression property. Removing and re-creating
        /// inputs drops their existing wires. The wire actions recorded in ExecuteSingle are what
        /// let an undo restore them.
        /// </summary>
        private static McpToolCallResult TrySetExpression(IGH_DocumentObject obj, string expression)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return McpToolHelper.Error("Expression string cannot be empty");
            }

            try
            {
                var variables = ParseExpressionVariables(expression);

                if (obj is IGH_Component comp)
                {
                    var server = comp.Params;

                    // 1. Remove all existing VariantParameter inputs
                    var toRemove = server.Input.ToList();
                    foreach (var param in toRemove)
                    {
                        server.UnregisterParameter(param, false);
                    }
                    server.OnParametersChanged();

                    // 2. Look up the VariantParameter type
                    var variantParamType = Type.GetType("MathComponents.ExpressionComponents.VariantParameter, MathComponents");
                    if (variantParamType != null)
                    {
                        // 3. Create and register new inputs for variables
                        foreach (var v in variables)
                        {
                            // If the created object is not an IGH_Param, that variable silently
                            // gets no input.
                            var newParam = Activator.CreateInstance(variantParamType) as IGH_Param;
                            if (newParam != null)
                            {
                                newParam.Name = v;
                                newParam.NickName = v;
                                server.RegisterInputParam(newParam);
                            }
                        }

                        // Trigger parameter updates
                        if (variables.Count > 0)
                        {
                            // An expression with no variables leaves the component with no inputs,
                            // and the change notice already raised after the removal stands.
                            server.OnParametersChanged();
                        }
                    }
                    else
                    {
                        BedrockLog.Debug("SetValuesTool: Could not load VariantParameter type — dynamic inputs cannot be created for expression variables.");
                        // The removed inputs are put back and the expression is left unset.
                        foreach (var param in toRemove)
                            server.RegisterInputParam(param);
                        // Restores the original inputs in their original order before reporting
                        // failure, so the component keeps the inputs it had.
                        server.OnParametersChanged();
                        return McpToolHelper.Error("Could not load the expression's variable parameter type; the expression was not set.");
                    }
                }

                // 4. Set the expression
                var expressionProp = obj.GetType().GetProperty("Expression", BindingFlags.Public | BindingFlags.Instance);
                // Objects that are not IGH_Component skip the input rebuild and come straight
                // here.
                if (expressionProp != null)
                {
                    expressionProp.SetValue(obj, expression);
                    obj.Attributes?.ExpireLayout();
                    obj.ExpireSolution(true);
                    return McpToolHelper.Json(new { success = true, type = "expression", expression, variables = variables.ToArray() });
                }

                return McpToolHelper.Error($"Could not find 'Expression' property on '{obj.Name}'");
            }
            catch (Exception ex)
            {
                return McpToolHelper.Error($"Failed to set expression: {ex.Message}");
            }
        }

        /// <summary>
        /// Collects candidate variable names in order of first appearance. Example: "Sin(a)+A*2"
        /// gives the tokens Sin, a and A ("2" is not matched). Sin is a known function, and A
        /// repeats a regardless of case, so the result is [a].
        /// </summary>
        private static List<string> ParseExpressionVariables(string expression)
        {
            var tokenRegex = new Regex(@"\b[a-zA-Z_][a-zA-Z0-9_]*\b");
            var matches = tokenRegex.Matches(expression);
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var variables = new List<string>();

            foreach (Match m in matches)
            {
                var val = m.Value;

                // The regex only matches tokens that start with a letter or underscore, so this
                // test drops only word-like tokens that double.TryParse accepts.
                if (double.TryParse(val, out _)) continue; // Skip numbers
                if (KnownFunctions.Contains(val)) continue; // Skip functions

                // seen ignores case, so x and X share a single input named after the first
                // spelling seen.
                if (seen.Add(val)) // If true, it was not already in the set
                {
                    variables.Add(val);
                }
            }

            return variables;
        }

        /// <summary>
        /// Recognises Construct Point components by name rather than by type.
        /// </summary>
        private static bool IsConstructPointComponent(IGH_DocumentObject obj)
        {
            if (obj is not IGH_Component comp) return false;
            // At least three inputs are required, because TrySetConstructPoint writes X, Y and Z
            // positionally.
            if (comp.Params.Input.Count < 3) return false;

            // Check via name matching
            return comp.Name.IndexOf("ConstructPoint", StringComparison.OrdinalIgnoreCase) >= 0
                || comp.NickName.IndexOf("ConstructPoint", StringComparison.OrdinalIgnoreCase) >= 0
                || comp.GetType().Name.IndexOf("ConstructPoint", StringComparison.OrdinalIgnoreCase) >= 0
                || comp.Name.IndexOf("Construct Point", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Writes the parsed coordinates to the first three inputs in order, so the input order
        /// alone decides which value is X, Y or Z.
        /// </summary>
        private static McpToolCallResult TrySetConstructPoint(IGH_Component? comp, string valueStr)
        {
            if (comp == null)
            {
                return McpToolHelper.Error("Component is not a valid Construct Point component");
            }

            // Parse "{x,y,z}" or JSON {"X":1,"Y":2,"Z":3}
            if (!TryExtractXyz(valueStr, out var xv, out var yv, out var zv))
            {
                return McpToolHelper.Error($"Cannot extract X/Y/Z from '{valueStr}'. Use JSON '{{\"X\":1,\"Y\":2,\"Z\":3}}' or '{{1,2,3}}'.");
            }

            try
            {
                var values = new[] { xv, yv, zv };

                for (int i = 0; i < 3 && i < comp.Params.Input.Count; i++)
                {
                    var inputParam = comp.Params.Input[i];
                    // Wires are removed so that the persistent value is used instead of upstream
                    // data.
                    inputParam.RemoveAllSources();

                    // Inputs that are not number params are skipped silently but still lose their
                    // wires, and success is still reported.
                    if (inputParam is GH_PersistentParam<GH_Number> persistentParam)
                    {
                        persistentParam.SetPersistentData(new GH_Number(values[i]));
                        persistentParam.OnObjectChanged(GH_ObjectEventType.PersistentData);
                        // Each input is expired without a recompute; the single
                        // ExpireSolution(true) on the component after the loop then triggers one
                        // solution for all three values.
                        persistentParam.ExpireSolution(false);
                    }
                }

                comp.Attributes?.ExpireLayout();
                comp.ExpireSolution(true);

                return McpToolHelper.Json(new { success = true, type = "constructPoint", x = xv, y = yv, z = zv });
            }
            catch (Exception ex)
            {
                return McpToolHelper.Error($"Failed to set Construct Point: {ex.Message}");
            }
        }

        /// <summary>
        /// Replaces the param's persistent data with one point. Example: "{1, 2.5, -3}" stores
        /// Point3d(1, 2.5, -3) at path {0}.
        /// </summary>
        private static McpToolCallResult TrySetPointParam(Param_Point paramPoint, string valueStr)
        {
            // Parse "{x,y,z}" or JSON {"X":1,"Y":2,"Z":3}
            if (!TryExtractXyz(valueStr, out var xv, out var yv, out var zv))
            {
                return McpToolHelper.Error($"Cannot parse point from '{valueStr}'. Use JSON '{{\"X\":1,\"Y\":2,\"Z\":3}}' or '{{1,2,3}}'.");
            }

            try
            {
                var point3d = new Point3d(xv, yv, zv);

                // For point parameters, also remove connected sources so persistent data takes effect
                if (paramPoint.Kind == GH_ParamKind.input || paramPoint.Kind == GH_ParamKind.floating)
                {
                    // Only input and floating params lose their wires. A param of any other kind
                    // keeps its sources even though its persistent data is replaced.
                    paramPoint.RemoveAllSources();
                }

                // Clearing first means exactly one point remains, whatever the param held before.
                paramPoint.PersistentData.Clear();
                paramPoint.PersistentData.Append(new GH_Point(point3d), new Grasshopper.Kernel.Data.GH_Path(0));
                paramPoint.OnObjectChanged(GH_ObjectEventType.PersistentData);
                paramPoint.Attributes?.ExpireLayout();
                paramPoint.ExpireSolution(true);

                return McpToolHelper.Json(new { success = true, type = "point", x = xv, y = yv, z = zv });
            }
            catch (Exception ex)
            {
                return McpToolHelper.Error($"Failed to set point: {ex.Message}");
            }
        }

        /// <summary>
        /// Matches on the display name or on a type name containing "GraphMapper", ignoring case
        /// either way.
        /// </summary>
        private static bool IsGraphMapper(IGH_DocumentObject obj)
        {
            if (string.Equals(obj?.Name, "Graph Mapper", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            var typeName = obj?.GetType().Name ?? string.Empty;
            return typeName.IndexOf("GraphMapper", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Tries three ways to install the new graph, stopping at the first that works: setting
        /// Graph on the object's existing Container, storing a newly created GH_GraphContainer
        /// through a writable Container property, or setting a Graph property directly on the
        /// object.
        /// </summary>
        private static McpToolCallResult TrySetGraphMapper(IGH_DocumentObject obj, string valueStr)
        {
            // A null value becomes "Bezier" before normalising, so a graph mapper sent no value is
            // reset to a Bezier graph.
            var normalized = NormalizeGraphTypeName(valueStr?.Trim() ?? "Bezier");
            if (!GraphClassMap.TryGetValue(normalized, out var className))
            {
                return McpToolHelper.Error($"Unknown graph type '{valueStr}'. Supported: {string.Join(", ", GraphClassMap.Keys)}");
            }

            try
            {
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                var objType = obj.GetType();
                var asm = objType.Assembly;
                // Graph classes are looked up in the assembly that defines the mapper object's own
                // type.
                var graphType = asm.GetType($"Grasshopper.Kernel.Graphs.{className}");
                if (graphType == null)
                {
                    return McpToolHelper.Error($"Could not resolve graph class '{className}'");
                }

                var graph = Activator.CreateInstance(graphType);
                if (graph == null)
                {
                    return McpToolHelper.Error($"Could not create instance of '{className}'");
                }

                // Instance properties are searched whether public or not, since the container and
                // graph may not be exposed publicly.
                var containerProp = objType.GetProperty("Container", flags);
                object? container = (containerProp != null && containerProp.CanRead) ? containerProp.GetValue(obj) : null;

                var assigned = false;
                if (container != null)
                {
                    var containerType = container.GetType();
                    var graphProp = containerType.GetProperty("Graph", flags);
                    // IsInstanceOfType checks that the property accepts the created graph, so
                    // SetValue does not throw a type mismatch.
                    if (graphProp != null && graphProp.CanWrite && graphProp.PropertyType.IsInstanceOfType(graph))
                    {
                        graphProp.SetValue(container, graph);
                        assigned = true;
                    }
                }

                // In this second way, assigned turns true once the new container is stored on the
                // object through Container.
                if (!assigned)
                {
                    var coreContainerType = asm.GetType("Grasshopper.Kernel.Graphs.GH_GraphContainer");
                    if (coreContainerType != null)
                    {
                        var newContainer = Activator.CreateInstance(coreContainerType);
                        if (newContainer != null)
                        {
                            var graphProp = coreContainerType.GetProperty("Graph", flags);
                            if (graphProp != null && graphProp.CanWrite && graphProp.PropertyType.IsInstanceOfType(graph))
                            {
                                graphProp.SetValue(newContainer, graph);
                            }

                            if (containerProp != null && containerProp.CanWrite)
                            {
                                containerProp.SetValue(obj, newContainer);
                                container = newContainer;
                                assigned = true;
                            }
                        }
                    }
                }

                if (!assigned)
                {
                    var graphPropDirect = objType.GetProperty("Graph", flags);
                    if (graphPropDirect != null && graphPropDirect.CanWrite && graphPropDirect.PropertyType.IsInstanceOfType(graph))
                    {
                        graphPropDirect.SetValue(obj, graph);
                        assigned = true;
                    }
                }

                if (!assigned)
                {
                    return McpToolHelper.Error($"Could not assign graph type '{normalized}' to Graph Mapper");
                }

                obj.Attributes?.ExpireLayout();
                // Only active objects can be expired; other objects just get the layout refresh
                // above.
                if (obj is IGH_ActiveObject activeObj)
                {
                    activeObj.ExpireSolution(true);
                }

                return McpToolHelper.Json(new { success = true, type = "graphMapper", graph = normalized });
            }
            catch (Exception ex)
            {
                return McpToolHelper.Error($"Failed to set graph mapper: {ex.Message}");
            }
        }

        /// <summary>
        /// Turns free-form names into GraphClassMap keys. Example: "Square-Root" keeps only letters
        /// and digits and becomes "SquareRoot", and "sine summation" maps to "SineSummation". A
        /// blank name becomes "Bezier".
        /// </summary>
        private static string NormalizeGraphTypeName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "Bezier";
            var lower = name.ToLowerInvariant();
            return lower switch
            {
                "sine summation" => "SineSummation",
                "square root" => "SquareRoot",
                _ => new string(name.Where(char.IsLetterOrDigit).ToArray())
            };
        }

        /// <summary>
        /// Detects whether a value request is for parameter modifiers (mapping, simplify, reverse, etc.)
        /// rather than setting a simple value.
        /// </summary>
        private static bool IsParameterModifiersRequest(IGH_DocumentObject obj, string valueStr, string targetParam)
        {
            // If targetParameterName is explicitly provided, this is a param modifier request
            if (!string.IsNullOrEmpty(targetParam))
            {
                // When a target parameter name is given to a component whose value does not look
                // like modifiers, this returns false. The value then goes to the ordinary handlers
                // and the target name is ignored.
                if (obj is IGH_Component || obj is IGH_Param)
                {
                    return LooksLikeModifiersJson(valueStr);
                }
            }

            // If the object itself is a param (not a component) and value looks like modifiers JSON
            if (obj is IGH_Param && LooksLikeModifiersJson(valueStr))
            {
                // A standalone param counts as a modifier request without any target name.
                return true;
            }

            return false;
        }

        /// <summary>
        /// A quick substring test, not a JSON parse. Example: '{"mapping":"graft"}' passes, and so
        /// does any param text that starts with '{' and mentions one of these words, which then
        /// fails the JSON parse in TrySetParameterModifiers.
        /// </summary>
        private static bool LooksLikeModifiersJson(string s)
        {
            if (string.IsNullOrEmpty(s) || !s.TrimStart().StartsWith("{")) return false;
            var lower = s.ToLowerInvariant();
            return lower.Contains("mapping") || lower.Contains("simplify") || lower.Contains("reverse")
                || lower.Contains("graft") || lower.Contains("flatten") || lower.Contains("reparameterize");
        }

        /// <summary>
        /// Parses the value as JSON, picks the target param, and then applies mapping, simplify,
        /// reverse, expression and reparameterize in that order. The solution is expired only when
        /// at least one of them took effect.
        /// </summary>
        private static McpToolCallResult TrySetParameterModifiers(IGH_DocumentObject obj, string valueStr, string targetParamName)
        {
            try
            {
                // Malformed JSON throws JsonException here and is reported by the first catch
                // below.
                using var doc = JsonDocument.Parse(valueStr);
                var root = doc.RootElement;

                // Find the target parameter
                IGH_Param? param;
                // For a standalone param any target name is ignored and the param itself is
                // changed.
                if (obj is IGH_Component comp && !string.IsNullOrEmpty(targetParamName))
                {
                    param = FindParameterByName(comp, targetParamName);
                    if (param == null)
                    {
                        return McpToolHelper.Error($"Parameter '{targetParamName}' not found on component '{comp.NickName}'");
                    }
                }
                else if (obj is IGH_Param p)
                {
                    param = p;
                }
                else
                {
                    return McpToolHelper.Error("Target object is not a component or parameter");
                }

                var changed = false;
                var applied = new List<string>();

                // Data mapping
                if (root.TryGetProperty("mapping", out var mappingEl) || root.TryGetProperty("Mapping", out mappingEl))
                {
                    // Only "mapping" and "Mapping" are looked up, so other casings of the key are
                    // not recognised. A value that is not a JSON string makes GetString throw,
                    // which the general catch reports.
                    var mappingStr = mappingEl.GetString();
                    switch (mappingStr?.ToLowerInvariant())
                    {
                        case "none": param.DataMapping = GH_DataMapping.None; changed = true; applied.Add("mapping=None"); break;
                        case "flatten": param.DataMapping = GH_DataMapping.Flatten; changed = true; applied.Add("mapping=Flatten"); break;
                        case "graft": param.DataMapping = GH_DataMapping.Graft; changed = true; applied.Add("mapping=Graft"); break;
                        // Because mapping is the first key handled, an invalid mapping returns
                        // before any other modifier is applied.
                        default: return McpToolHelper.Error($"Invalid mapping '{mappingStr}'. Use: None, Flatten, Graft.");
                    }
                }

                // Simplify
                if (root.TryGetProperty("simplify", out var simplifyEl) || root.TryGetProperty("Simplify", out simplifyEl))
                {
                    // GetBoolean throws on anything but a JSON true or false, including the string
                    // "true"; the general catch reports it.
                    param.Simplify = simplifyEl.GetBoolean();
                    changed = true;
                    applied.Add($"simplify={param.Simplify}");
                }

                // Reverse
                if (root.TryGetProperty("reverse", out var reverseEl) || root.TryGetProperty("Reverse", out reverseEl))
                {
                    param.Reverse = reverseEl.GetBoolean();
                    changed = true;
                    applied.Add($"reverse={param.Reverse}");
                }

                // Expression handling for components that support it
                if (root.TryGetProperty("expression", out var exprElement) || root.TryGetProperty("Expression", out exprElement))
                {
                    var expressionStr = exprElement.GetString();
                    // Counts as applied only when the param has a writable Expression property;
                    // otherwise the key is skipped without an error.
                    if (TrySetParamExpression(param, expressionStr))
                    {
                        changed = true;
                        applied.Add($"expression={expressionStr ?? "(cleared)"}");
                    }
                }

                // Reparameterize handling for components that support it
                if (root.TryGetProperty("reparameterize", out var reparamEl) || root.TryGetProperty("Reparameterize", out reparamEl))
                {
                    var doReparam = reparamEl.GetBoolean();
                    // false is accepted but does nothing; only true tries to reparameterize.
                    if (doReparam && TryReparameterize(param))
                    {
                        changed = true;
                        applied.Add("reparameterize=true");
                    }
                }

                if (changed)
                {
                    param.Attributes?.ExpireLayout();
                    param.ExpireSolution(true);
                    return McpToolHelper.Json(new
                    {
                        success = true,
                        type = "parameterModifiers",
                        target = param.NickName ?? param.Name,
                        applied = applied.ToArray()
                    });
                }

                // Reached when no known key was present, or when the only keys present were
                // expression or reparameterize and the param supports neither.
                return McpToolHelper.Error("No recognized modifier properties found in the value JSON");
            }
            catch (JsonException ex)
            {
                return McpToolHelper.Error($"Failed to parse modifiers JSON: {ex.Message}");
            }
            catch (Exception ex)
            {
                return McpToolHelper.Error($"Failed to set parameter modifiers: {ex.Message}");
            }
        }

        /// <summary>
        /// Searches in four passes, and the first hit wins: exact name in inputs, exact name in
        /// outputs, whitespace-free prefix in inputs, then the same in outputs. Example: "bas"
        /// finds an input named "Base Plane" by prefix, but "plane" does not, since matching is by
        /// prefix only.
        /// </summary>
        private static IGH_Param? FindParameterByName(IGH_Component component, string name)
        {
            // Case-insensitive exact matches
            foreach (var p in component.Params.Input)
            {
                if (string.Equals(p.NickName, name, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return p;
                }
            }

            foreach (var p in component.Params.Output)
            {
                if (string.Equals(p.NickName, name, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return p;
                }
            }

            // Whitespace-insensitive prefix matching
            var normalizedTarget = StripWhitespace(name);
            // A blank name is refused, because an empty prefix would match the first param of
            // every component.
            if (string.IsNullOrEmpty(normalizedTarget)) return null;

            foreach (var p in component.Params.Input)
            {
                var strippedNick = StripWhitespace(p.NickName);
                var strippedName = StripWhitespace(p.Name);
                if ((!string.IsNullOrEmpty(strippedNick) && strippedNick.StartsWith(normalizedTarget, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrEmpty(strippedName) && strippedName.StartsWith(normalizedTarget, StringComparison.OrdinalIgnoreCase)))
                {
                    return p;
                }
            }

            foreach (var p in component.Params.Output)
            {
                var strippedNick = StripWhitespace(p.NickName);
                var strippedName = StripWhitespace(p.Name);
                if ((!string.IsNullOrEmpty(strippedNick) && strippedNick.StartsWith(normalizedTarget, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrEmpty(strippedName) && strippedName.StartsWith(normalizedTarget, StringComparison.OrdinalIgnoreCase)))
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true once a writable Expression property has been set. Any reflection failure
        /// returns false, and the caller then leaves the key out of applied.
        /// </summary>
        private static bool TrySetParamExpression(IGH_Param param, string? expression)
        {
            try
            {
                var type = param.GetType();
                var expressionProp = FindPropertyInHierarchy(type, "Expression");
                if (expressionProp != null && expressionProp.CanWrite)
                {
                    // A null expression is written as an empty string, which the next step also
                    // uses to switch the expression off.
                    expressionProp.SetValue(param, expression ?? string.Empty);

                    var useExprProp = FindPropertyInHierarchy(type, "UseExpression");
                    if (useExprProp != null && useExprProp.CanWrite)
                    {
                        // Turned on for a non-empty expression and off for an empty one, where the
                        // param has such a property.
                        useExprProp.SetValue(param, !string.IsNullOrEmpty(expression));
                    }

                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries a writable bool property under both spellings first, then a public parameterless
        /// method under both spellings. It returns false when neither exists or when reflection
        /// throws.
        /// </summary>
        private static bool TryReparameterize(IGH_Param param)
        {
            try
            {
                var type = param.GetType();
                var prop = type.GetProperty("Reparameterize", BindingFlags.Public | BindingFlags.Instance)
                           ?? type.GetProperty("Reparametrize", BindingFlags.Public | BindingFlags.Instance);

                // A property of the right name but another type, or one that is read-only, is
                // passed over in favour of the method lookup.
                if (prop?.PropertyType == typeof(bool) && prop.CanWrite)
                {
                    prop.SetValue(param, true);
                    return true;
                }

                // GetMethod throws when the name is overloaded; the catch turns that into false.
                var method = type.GetMethod("Reparameterize", BindingFlags.Public | BindingFlags.Instance)
                             ?? type.GetMethod("Reparametrize", BindingFlags.Public | BindingFlags.Instance);

                if (method != null && method.GetParameters().Length == 0)
                {
                    method.Invoke(param, null);
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The public lookup finds inherited public properties. Non-public ones on base classes are
        /// not returned by a single lookup, so the loop checks each class level in turn with
        /// DeclaredOnly.
        /// </summary>
        private static PropertyInfo? FindPropertyInHierarchy(Type type, string name)
        {
            var prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (prop != null) return prop;

            var current = type;
            while (current != null && current != typeof(object))
            {
                prop = current.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (prop != null) return prop;
                current = current.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Null or empty input gives an empty string, which lets callers compare and prefix-match
        /// without null checks.
        /// </summary>
        private static string StripWhitespace(string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                return new string(input.Where(c => !char.IsWhiteSpace(c)).ToArray());
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads three doubles from either a JSON object or comma-separated text, and returns false
        /// with all three set to zero when neither form works.
        /// </summary>
        private static bool TryExtractXyz(string valueStr, out double x, out double y, out double z)
        {
            // The out values are assigned up front so that every early return leaves them defined.
            x = y = z = 0;

            if (string.IsNullOrEmpty(valueStr)) return false;

            var trimmed = valueStr.Trim();

            // Try JSON format: {"X":1,"Y":2,"Z":3} or {"x":1,"y":2,"z":3}
            if (trimmed.StartsWith("{") && trimmed.Contains(":"))
            {
                try
                {
                    // When the JSON parses, the result is final: a missing key returns false
                    // without trying the comma form. Malformed JSON, or a non-numeric value where
                    // GetDouble throws, falls through to the comma form instead.
                    using var doc = JsonDocument.Parse(trimmed);
                    var root = doc.RootElement;
                    var found = true;

                    if (root.TryGetProperty("X", out var xEl) || root.TryGetProperty("x", out xEl))
                        x = xEl.GetDouble();
                    else found = false;

                    if (root.TryGetProperty("Y", out var yEl) || root.TryGetProperty("y", out yEl))
                        y = yEl.GetDouble();
                    else found = false;

                    if (root.TryGetProperty("Z", out var zEl) || root.TryGetProperty("z", out zEl))
                        z = zEl.GetDouble();
                    else found = false;

                    // All three of X, Y and Z (either case) must be present; the values already
                    // read are still left in the out parameters when one is missing.
                    return found;
                }
                catch { }
            }

            // Try comma-separated: "1,2,3" or "{1,2,3}"
            var cleaned = trimmed;
            // Only a matching pair of outer braces is stripped, so "{1,2,3}" and "1,2,3" parse the
            // same way.
            if (cleaned.StartsWith("{") && cleaned.EndsWith("}"))
            {
                cleaned = cleaned.Substring(1, cleaned.Length - 2);
            }

            // Parts after the third are ignored, so "1,2,3,4" gives (1, 2, 3). Invariant culture
            // means the decimal point must be '.', since ',' already splits the parts.
            var parts = cleaned.Split(',');
            if (parts.Length >= 3 &&
                double.TryParse(parts[0].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out x) &&
                double.TryParse(parts[1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out y) &&
                double.TryParse(parts[2].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out z))
            {
                return true;
            }

            // Resets the outs, because a failed TryParse on the second or third part leaves the
            // earlier ones already written.
            x = y = z = 0;
            return false;
        }

        /// <summary>
        /// Attempts to parse a colour string from various common formats:
        /// - Hex: "#FF0000" or "#FF0000FF"
        /// - Known colour names: "Red", "Blue", "CornflowerBlue"
        /// </summary>
        private static bool TryParseColour(string? s, out Color colour)
        {
            // Color.Empty is the result for every false return.
            colour = Color.Empty;
            if (string.IsNullOrEmpty(s)) return false;

            // Try hex formats first
            if (s.StartsWith("#"))
            {
                // Must be 6 or 8 hex digits
                if (s.Length == 7 || s.Length == 9)
                {
                    try
                    {
                        // Only strings of 7 or 9 characters including '#' are tried here. Shorter
                        // hex such as "#F00" skips this step, and the name lookup below then
                        // rejects it.
                        colour = ColorTranslator.FromHtml(s);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            // Try known colour names
            try
            {
                // FromName does not fail on unknown names but returns a colour that is not a known
                // colour, so IsKnownColor decides the result.
                colour = Color.FromName(s);
                return colour.IsKnownColor;
            }
            catch
            {
                return false;
            }
        }
    }
}
