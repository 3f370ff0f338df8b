// McpTools.cs
// Bedrock.McpServer — get_document_info, get_selected_components, get_component_value, get_runtime_value

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.Json;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;

namespace Bedrock.McpServer.Tools
{
    /// <summary>
    /// Reads the current value from a Grasshopper component by instanceGuid.
    /// Returns slider value/range, panel text, toggle state, or swatch colour as JSON.
    /// </summary>
    internal class GetComponentValueTool : McpToolBase<GetComponentValueInput>
    {
        /// <summary>
        /// Tool identifier that clients use to select this tool; it must differ from the name of
        /// every other registered tool.
        /// </summary>
        public override string Name => "get_component_value";

        /// <summary>
        /// Text sent to clients to describe the tool; the embedded example shows the single-key
        /// argument object that the schema below requires.
        /// </summary>
        public override string Description =>
            "Reads the current value from a Grasshopper component by instanceGuid. " +
            "Returns slider value/range, panel text, toggle state, swatch colour, script code/language/errors, or parameter data as appropriate for the component type. " +
            "Example: {\"componentId\":\"<instanceGuid>\"}";

        /// <summary>
        /// A new schema object is built on each read of this property; it declares one string
        /// property, componentId, which is required.
        /// </summary>
        public override McpInputSchema InputSchema => new()
        {
            Properties =
            {
                ["componentId"] = new McpPropertySchema
                {
                    Type = "string",
                    Description = "The instanceGuid of the component to read"
                }
            },
            Required = new List<string> { "componentId" }
        };

        /// <summary>
        /// Checks the found object against the special canvas objects (slider, panel, toggle,
        /// swatch) and script components before the generic component and parameter branches, so
        /// that they report their own settings rather than only their data; the first matching
        /// branch returns.
        /// </summary>
        protected override McpToolCallResult Execute(GetComponentValueInput input)
        {
            // A null, empty or malformed id fails TryParse, so the caller gets an error result
            // rather than an exception.
            if (!Guid.TryParse(input.ComponentId, out Guid id))
                return McpToolHelper.Error("Invalid componentId GUID");

            // The lookup always uses the document on the active canvas, so an id from another open
            // document is reported as not found.
            var doc = Instances.ActiveCanvas?.Document;
            if (doc is null)
                return McpToolHelper.Error("No active Grasshopper document");

            // The true argument limits the search to top-level objects, so a parameter owned by a
            // component is not found by its own id.
            var obj = doc.FindObject(id, true);

            if (obj is null)
                return McpToolHelper.Error("Component not found: " + input.ComponentId);

            // Slider: name, nickName, value, minimum, maximum, decimalPlaces
            if (obj is GH_NumberSlider slider)
                return McpToolHelper.Json(new
                {
                    type = "slider",
                    name = slider.Name,
                    nickName = slider.NickName,
                    value = slider.CurrentValue,
                    minimum = slider.Slider.Minimum,
                    maximum = slider.Slider.Maximum,
                    decimalPlaces = slider.Slider.DecimalPlaces
                });

            // Panel: name, nickName, text, multiline
            if (obj is GH_Panel panel)
                return McpToolHelper.Json(new
                {
                    type = "panel",
                    name = panel.Name,
                    nickName = panel.NickName,
                    text = panel.UserText,
                    multiline = panel.Properties.Multiline
                });

            // Boolean Toggle: name, nickName, value
            if (obj is GH_BooleanToggle toggle)
                return McpToolHelper.Json(new
                {
                    type = "toggle",
                    name = toggle.Name,
                    nickName = toggle.NickName,
                    value = toggle.Value
                });

            // Colour Swatch: name, nickName, hex, r, g, b, a
            if (obj is GH_ColourSwatch swatch)
            {
                // Only red, green and blue go into the hex string, with alpha reported separately;
                // for example R=255, G=128, B=0 gives "#FF8000".
                var c = swatch.SwatchColour;
                return McpToolHelper.Json(new
                {
                    type = "swatch",
                    name = swatch.Name,
                    nickName = swatch.NickName,
                    hex = $"#{c.R:X2}{c.G:X2}{c.B:X2}",
                    r = c.R,
                    g = c.G,
                    b = c.B,
                    a = c.A
                });
            }

            // Script components (C# or Python): extract code, language, errors
            if (ScriptComponentHelper.IsScriptComponent(obj))
            {
                // The code falls back to an empty string below, but the language is stored as
                // returned and may be null.
                string? code = ScriptComponentHelper.ExtractCode(obj);
                string? language = ScriptComponentHelper.GetScriptLanguage(obj);
                var errors = ScriptComponentHelper.GetRuntimeErrors(obj);
                var warnings = ScriptComponentHelper.GetRuntimeWarnings(obj);

                // A dictionary is used instead of an anonymous type so that the errors, warnings,
                // inputs and outputs keys can be added only when they apply.
                var result = new Dictionary<string, object?>
                {
                    ["type"] = "script",
                    ["name"] = obj.Name,
                    ["nickName"] = obj.NickName,
                    ["language"] = language,
                    ["code"] = code ?? ""
                };

                // The errors and warnings keys are left out entirely when their lists are empty,
                // so a missing key means no messages.
                if (errors.Count > 0) result["errors"] = errors;
                if (warnings.Count > 0) result["warnings"] = warnings;

                // A script object that is not an IGH_Component gets no inputs or outputs keys at
                // all.
                if (obj is IGH_Component sc)
                {
                    // NickName is used unless it is null; an empty nickname is kept and does not
                    // fall back to Name.
                    result["inputs"] = sc.Params.Input.Select(p => new
                    {
                        name = p.NickName ?? p.Name,
                        type = p.TypeName
                    }).ToList();
                    result["outputs"] = sc.Params.Output.Select(p => new
                    {
                        name = p.NickName ?? p.Name,
                        type = p.TypeName
                    }).ToList();
                }

                return McpToolHelper.Json(result);
            }

            // Generic component: return name and the current values of each output
            if (obj is IGH_Component component)
            {
                // Return each output slot with its current runtime values,
                // so callers can retrieve computed values (e.g. XYZ origin) without
                // routing through a slider just to read a panel-adjust output.
                var outputSlots = new List<object>();
                // Reads the data from the last solution; an output that has not been computed yet
                // gives an empty values list.
                foreach (var output in component.Params.Output)
                {
                    var values = new List<string>();
                    // AllData(true) flattens every branch of the data tree into one sequence and
                    // skips null items, so branch structure is lost here.
                    foreach (var raw in output.VolatileData.AllData(true))
                    {
                        // At most 20 values are kept and the marker is appended as a 21st entry;
                        // with 25 items the list holds 20 values followed by "... (truncated)",
                        // while count below still reports the full total.
                        if (values.Count >= 20) { values.Add("... (truncated)"); break; }
                        // Each value is its ToString text, and "null" is written only when that
                        // text is null.
                        values.Add(raw?.ToString() ?? "null");
                    }
                    outputSlots.Add(new
                    {
                        name = output.Name,
                        type = output.TypeName,
                        count = output.VolatileDataCount,
                        values
                    });
                }

                // The generic branch returns only outputs; input parameters of a non-script
                // component are not reported.
                return McpToolHelper.Json(new
                {
                    type = "component",
                    name = component.Name,
                    nickName = component.NickName,
                    outputs = outputSlots
                });
            }

            // Reached for top-level parameters that matched none of the special types above, and
            // applies the same 20-value cap as the component branch.
            if (obj is IGH_Param param)
            {
                var volatileValues = new List<string>();
                foreach (var raw in param.VolatileData.AllData(true))
                {
                    if (volatileValues.Count >= 20) { volatileValues.Add("... (truncated)"); break; }
                    volatileValues.Add(raw?.ToString() ?? "null");
                }

                return McpToolHelper.Json(new
                {
                    type = "param",
                    name = param.Name,
                    nickName = param.NickName,
                    typeName = param.TypeName,
                    volatileDataCount = param.VolatileDataCount,
                    data = volatileValues
                });
            }

            // Any other object, such as a group, is reported only by name and runtime type name,
            // without a value.
            return McpToolHelper.Json(new
            {
                type = "unknown",
                name = obj.Name,
                objType = obj.GetType().Name
            });
        }
    }

    /// <summary>
    /// Returns metadata about the active Rhino + Grasshopper documents:
    /// document name/path, unit system, tolerances, open GH documents.
    /// </summary>
    internal class GetDocumentInfoTool : IMcpTool
    {
        /// <summary>
        /// Implements IMcpTool directly rather than the typed base, so it receives the raw
        /// arguments and never reads them.
        /// </summary>
        public string Name => "get_document_info";

        /// <summary>
        /// Tells clients to call this before creating geometry because units and tolerances govern
        /// how coordinates are read.
        /// </summary>
        public string Description =>
            "Returns metadata about the active Rhino document (file name, units, tolerances) " +
            "and all open Grasshopper documents. " +
            "**Call first** to understand units and tolerance before creating geometry.";

        /// <summary>
        /// No properties and no required list, so an empty argument object is valid.
        /// </summary>
        public McpInputSchema InputSchema => new()
        {
            Required = null  // no required parameters
        };

        /// <summary>
        /// Never returns an error result; a missing Rhino or Grasshopper document is reported as
        /// null parts of the JSON.
        /// </summary>
        public McpToolCallResult Execute(JsonElement? arguments)
        {
            // The two documents are looked up independently, so either part of the result can be
            // null while the other is filled in.
            RhinoDoc? rhinoDoc = RhinoDoc.ActiveDoc;
            GH_Document? ghDoc = Instances.ActiveCanvas?.Document;

            // The rhino part is null when no Rhino document is active, and activeDocument is null
            // when no canvas document is open.
            object result = new
            {
                rhino = rhinoDoc == null ? null : new
                {
                    name = rhinoDoc.Name ?? "(untitled)",
                    path = rhinoDoc.Path ?? "",
                    units = rhinoDoc.ModelUnitSystem.ToString(),
                    tolerance = rhinoDoc.ModelAbsoluteTolerance,
                    angleTolerance = rhinoDoc.ModelAngleToleranceRadians
                },
                grasshopper = new
                {
                    activeDocument = ghDoc == null ? null : new
                    {
                        name = ghDoc.DisplayName ?? "(untitled)",
                        path = ghDoc.FilePath ?? "",
                        objectCount = ghDoc.ObjectCount,
                        modified = ghDoc.IsModified
                    },
                    openDocuments = Instances.DocumentServer?.DocumentCount ?? 0
                }
            };

            // Serialized here with the shared options and wrapped by hand in a single text content
            // item instead of going through McpToolHelper.
            string json = JsonSerializer.Serialize(result, McpJsonOptions.Default);
            return new McpToolCallResult
            {
                Content = { new McpContent { Text = json } }
            };
        }
    }

    /// <summary>
    /// Returns the actual computed runtime data (values in data trees) from one or more
    /// Grasshopper components' output (or input) parameters.
    ///
    /// Unlike <see cref="GetComponentValueTool"/> (which returns static configuration
    /// such as script source, slider ranges, or panel text), this tool reads the
    /// <see cref="IGH_Param.VolatileData"/> — the actual values that result from the
    /// last graph solution.
    /// </summary>
    internal class GetRuntimeValuesTool : McpToolBase<GetRuntimeValuesInput>
    {
        /// <summary>
        /// Serves several component ids in one call and keeps each parameter's data-tree branches,
        /// unlike the flattened, 20-item view of get_component_value.
        /// </summary>
        public override string Name => "get_runtime_value";

        public override string Description =>
            "Reads the actual computed runtime data from one or more components' output (or input) parameters. " +
            "Returns the values that result from the last graph solution — not configuration like source code or " +
            "template text. Use this to verify that components produced the expected output " +
            "(e.g. IsValid = true, BBoxDims = {10,5,3}). Specify parameterName to read a specific " +
            "parameter, or omit to read all outputs. " +
            "Data trees are returned with branch paths and per-branch values (truncated at maxItems). " +
            "Example (single): {\"componentIds\":[\"<guid>\"],\"parameterName\":\"RoofSrf\",\"maxItems\":10}\n" +
            "Example (batch): {\"componentIds\":[\"<guid1>\",\"<guid2>\",\"<guid3>\"],\"maxItems\":10}";

        /// <summary>
        /// Only componentIds is required; the other three properties default inside Execute when
        /// absent.
        /// </summary>
        public override McpInputSchema InputSchema => new()
        {
            Properties =
            {
                ["componentIds"] = new McpPropertySchema
                {
                    Type = "array",
                    Description = "Array of instanceGuid strings for the components to read runtime data from.",
                    Items = new McpPropertySchema { Type = "string" }
                },
                ["parameterName"] = new McpPropertySchema
                {
                    Type = "string",
                    Description = "Optional: name or nickname of a specific parameter to read on each component. " +
                                  "If omitted, all output parameters are returned."
                },
                ["maxItems"] = new McpPropertySchema
                {
                    Type = "integer",
                    Description = "Optional: maximum number of data items to return per parameter (default 50). " +
                                  "Use a lower value for large datasets to keep responses manageable."
                },
                ["includeInputs"] = new McpPropertySchema
                {
                    Type = "boolean",
                    Description = "Optional: if true, also reads input parameter data (default false — outputs only)."
                }
            },
            Required = new List<string> { "componentIds" }
        };

        /// <summary>
        /// Runs ExecuteSingle for each id and merges the results into one response; a failure for
        /// one id is collected as a message and never fails the whole call, so even a batch where
        /// every id fails returns a normal result.
        /// </summary>
        protected override McpToolCallResult Execute(GetRuntimeValuesInput input)
        {
            // Rejects a null or empty list before the document check, so this message wins even
            // when no canvas is open.
            if (input.ComponentIds is null || input.ComponentIds.Count == 0)
                return McpToolHelper.Error("Missing 'componentIds' array");

            var doc = Instances.ActiveCanvas?.Document;
            if (doc is null)
                return McpToolHelper.Error("No active Grasshopper document");

            // Defaults are 50 items and outputs only; a maxItems of 0 or less makes every
            // non-empty parameter come back truncated with an empty first branch and no further
            // branches.
            int maxItems = input.MaxItems ?? 50;
            bool includeInputs = input.IncludeInputs ?? false;

            // ── Batch: process all componentIds ────────────────────────
            var successResults = new List<object>();
            var errors = new List<string>();

            // Ids are processed in the given order and duplicates are read again, so total counts
            // list entries rather than distinct components.
            foreach (string cid in input.ComponentIds)
            {
                // The same document, parameter name, limit and input flag apply to every id in the
                // batch.
                var r = ExecuteSingle(doc, cid, input.ParameterName, maxItems, includeInputs);
                if (r.IsError)
                {
                    // The error text is taken from the first content item of the single result and
                    // prefixed with the id it belongs to.
                    string? errMsg = r.Content.Count > 0 ? r.Content[0].Text : "Unknown error";
                    errors.Add($"[{cid}]: {errMsg}");
                }
                else
                {
                    // Successful single results are JSON text; parsing them back into a
                    // JsonElement lets each one nest as an object in the combined response instead
                    // of as an escaped string.
                    string? json = r.Content.Count > 0 ? r.Content[0].Text : "{}";
                    successResults.Add(JsonSerializer.Deserialize<JsonElement>(json!));
                }
            }

            // The errors property is null when nothing failed, and succeeded plus the number of
            // errors equals total.
            return McpToolHelper.Json(new
            {
                succeeded = successResults.Count,
                total = input.ComponentIds.Count,
                results = successResults,
                errors = errors.Count > 0 ? errors : null
            });
        }

        /// <summary>
        /// Handles one id and returns a full tool result, error or JSON, which Execute then
        /// unpacks.
        /// </summary>
        private static McpToolCallResult ExecuteSingle(
            GH_Document doc, string? componentId, string? parameterName, int maxItems, bool includeInputs)
        {
            if (!Guid.TryParse(componentId, out Guid id))
                return McpToolHelper.Error("Invalid componentId GUID");

            // Top-level search only, as in GetComponentValueTool, so a component's own input or
            // output parameter cannot be addressed by its id.
            var obj = doc.FindObject(id, true);
            if (obj is null)
                return McpToolHelper.Error("Component not found: " + componentId);

            // ── IGH_Component ───────────────────────────────────────────
            if (obj is IGH_Component comp)
            {
                var outputs = new List<object>();

                foreach (var outParam in comp.Params.Output)
                {
                    // With a parameter name given, only parameters whose Name or NickName match
                    // are kept, and more than one can match.
                    if (!string.IsNullOrEmpty(parameterName) &&
                        !NameMatches(outParam, parameterName)) continue;
                    outputs.Add(ReadParamData(outParam, maxItems, "output"));
                }

                // Inputs are added to the same list after the outputs, told apart by their
                // direction value.
                if (includeInputs)
                {
                    foreach (var inParam in comp.Params.Input)
                    {
                        if (!string.IsNullOrEmpty(parameterName) &&
                            !NameMatches(inParam, parameterName)) continue;
                        outputs.Add(ReadParamData(inParam, maxItems, "input"));
                    }
                }

                // Raises an error only when a name was given; with no name, a component without
                // outputs returns an empty parameters list.
                if (outputs.Count == 0 && !string.IsNullOrEmpty(parameterName))
                {
                    // The hint lists Name values only, so a parameter found by its nickname does
                    // not show that nickname here.
                    var available = comp.Params.Output.Select(p => p.Name)
                        .Concat(includeInputs ? comp.Params.Input.Select(p => p.Name) : Enumerable.Empty<string>());
                    return McpToolHelper.Error(
                        $"Parameter '{parameterName}' not found. " +
                        $"Available: {string.Join(", ", available)}");
                }

                // componentName prefers the nickname and falls back to Name only when the nickname
                // is null.
                return McpToolHelper.Json(new
                {
                    componentId = obj.InstanceGuid.ToString(),
                    componentName = comp.NickName ?? comp.Name,
                    parameters = outputs
                });
            }

            // ── IGH_Param (standalone parameter) ─────────────────────────
            if (obj is IGH_Param param)
            {
                // A standalone parameter is always returned whole; parameterName and includeInputs
                // are ignored for it.
                return McpToolHelper.Json(new
                {
                    componentId = obj.InstanceGuid.ToString(),
                    componentName = param.NickName ?? param.Name,
                    parameters = new[] { ReadParamData(param, maxItems, "standalone") }
                });
            }

            // Reached for top-level objects that are neither a component nor a parameter, such as
            // groups.
            return McpToolHelper.Error(
                $"Object '{obj.Name}' ({obj.GetType().Name}) does not have readable parameters");
        }

        /// <summary>
        /// Case-insensitive match on either name, so "roofsrf" matches a parameter named RoofSrf.
        /// </summary>
        private static bool NameMatches(IGH_Param param, string name) =>
            string.Equals(param.Name, name, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(param.NickName, name, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The maxItems budget is shared across all branches of one parameter and starts again for
        /// each parameter; with maxItems 10 and branches of 6 and 8 items, the first gives 6, the
        /// second gives 4 and is marked truncated, and later branches are left out.
        /// </summary>
        private static object ReadParamData(IGH_Param param, int maxItems, string direction)
        {
            // Reads the data left by the last solution; this method does not trigger a new
            // solution.
            IGH_Structure structure = param.VolatileData;
            int totalCount = param.VolatileDataCount;

            var branches = new List<object>();
            int returned = 0;
            bool truncated = false;

            // Branches are visited in the order of the structure's Paths list.
            foreach (GH_Path path in structure.Paths)
            {
                // Branches that come back null are skipped and do not appear in the output.
                var branch = structure.get_Branch(path);
                if (branch is null) continue;

                var items = new List<string>();
                foreach (var item in branch)
                {
                    // The limit is checked before each item, so the item that would exceed it is
                    // never formatted.
                    if (returned >= maxItems)
                    {
                        truncated = true;
                        break;
                    }
                    // Items that are not IGH_Goo become null through the cast and are written as
                    // "null".
                    items.Add(FormatGooValue(item as IGH_Goo));
                    returned++;
                }

                // A truncated branch is still added, with count giving its full size while values
                // holds only the items read.
                branches.Add(new
                {
                    branch = path.ToString(),
                    count = branch.Count,
                    values = items
                });

                // Stops after the branch that hit the limit, so the remaining branches are left
                // out of the branches list.
                if (truncated) break;
            }

            // totalCount and branchCount describe the full data, so a caller can compare them with
            // what was returned to see how much was dropped.
            var result = new Dictionary<string, object?>
            {
                ["name"] = param.Name,
                ["nickName"] = param.NickName,
                ["typeName"] = param.TypeName,
                ["direction"] = direction,
                ["totalCount"] = totalCount,
                ["branchCount"] = structure.PathCount,
                ["branches"] = branches
            };

            // The truncated key appears only when the limit was reached and is absent otherwise.
            if (truncated)
                result["truncated"] = true;

            return result;
        }

        /// <summary>
        /// Formats an IGH_Goo value into a human-readable string, inspecting the inner
        /// Rhino object type when the Goo is a ScriptVariable wrapper.
        /// </summary>
        private static string FormatGooValue(IGH_Goo? goo)
        {
            // A null item is written as the plain string "null", the same text used for non-Goo
            // items.
            if (goo is null) return "null";

            // Any exception thrown while unwrapping or reading geometry falls through to the
            // catch, which returns only the type name.
            try
            {
                // Read up front so the final fallback can still name the type when ToString gives
                // nothing.
                string typeName = goo.TypeName ?? goo.GetType().Name;

                // Try to unwrap known Rhino geometry types from ScriptVariable
                if (goo.ScriptVariable() is Point3d pt)
                    return $"Point3d({pt.X:G6}, {pt.Y:G6}, {pt.Z:G6})";

                // Each check calls ScriptVariable again; the first type that matches decides the
                // format, and G6 keeps six significant digits, so 1234.56789 prints as 1234.57.
                if (goo.ScriptVariable() is Vector3d vec)
                    return $"Vector3d({vec.X:G6}, {vec.Y:G6}, {vec.Z:G6})";

                // Only the plane's origin is written; its axes are not included.
                if (goo.ScriptVariable() is Plane pln)
                    return $"Plane(origin=({pln.Origin.X:G6},{pln.Origin.Y:G6},{pln.Origin.Z:G6}))";

                // Both end points and the length are written, so a line from (0,0,0) to (3,4,0)
                // shows length=5.
                if (goo.ScriptVariable() is Line line)
                    return $"Line(({line.From.X:G6},{line.From.Y:G6},{line.From.Z:G6})->({line.To.X:G6},{line.To.Y:G6},{line.To.Z:G6}), length={line.Length:G6})";

                // Written as its min and max corners.
                if (goo.ScriptVariable() is BoundingBox bbox)
                    return $"BBox(min=({bbox.Min.X:G6},{bbox.Min.Y:G6},{bbox.Min.Z:G6}), max=({bbox.Max.X:G6},{bbox.Max.Y:G6},{bbox.Max.Z:G6}))";

                // Geometry reference types
                if (goo.ScriptVariable() is Curve crv)
                    return $"Curve(degree={crv.Degree}, length={crv.GetLength():G6}, closed={crv.IsClosed})";

                // Only validity is reported for surfaces, with no size or domain.
                if (goo.ScriptVariable() is Surface srf)
                    return $"Surface(IsValid={srf.IsValid})";

                // Face and edge counts give a quick size check without serializing geometry.
                if (goo.ScriptVariable() is Brep brp)
                    return $"Brep(faces={brp.Faces.Count}, edges={brp.Edges.Count}, valid={brp.IsValid})";

                // Vertex and face counts plus validity.
                if (goo.ScriptVariable() is Mesh msh)
                    return $"Mesh(vertices={msh.Vertices.Count}, faces={msh.Faces.Count}, valid={msh.IsValid})";

                // Generic: use ToString() which usually includes a useful preview
                string str = goo.ToString();
                // A null or empty ToString result falls back to the type name in angle brackets.
                if (!string.IsNullOrEmpty(str))
                    return str;

                // Fallback: just the type name
                return $"<{typeName}>";
            }
            catch
            {
                // The typeName local is not in scope here, so the Goo's TypeName is read again,
                // with "unknown" when it is null.
                return $"<{goo.TypeName ?? "unknown"}>";
            }
        }
    }

    /// <summary>
    /// Returns details of all currently selected objects on the active Grasshopper canvas,
    /// including components, parameters, and groups. Useful for understanding
    /// which objects the user has highlighted before making edits.
    /// </summary>
    internal class GetSelectedComponentsTool : IMcpTool
    {
        /// <summary>
        /// Reports what is selected on the active canvas, including the wires into and out of each
        /// selected object.
        /// </summary>
        public string Name => "get_selected_components";

        /// <summary>
        /// Text sent to clients; it needs no arguments.
        /// </summary>
        public string Description =>
            "Returns details of all currently selected objects on the active Grasshopper canvas, " +
            "including their types, parameters, connections, and current values. Useful for understanding " +
            "user-selected context before making edits.";

        /// <summary>
        /// No properties and no required list, so the tool is called with an empty argument object.
        /// </summary>
        public McpInputSchema InputSchema => new()
        {
            Required = null  // no required parameters
        };

        /// <summary>
        /// Builds its results by hand instead of through McpToolHelper and never reads the
        /// arguments.
        /// </summary>
        public McpToolCallResult Execute(JsonElement? arguments)
        {
            var doc = Instances.ActiveCanvas?.Document;
            if (doc is null)
                return new McpToolCallResult
                {
                    IsError = true,
                    Content = { new McpContent { Text = "No active Grasshopper document" } }
                };

            // An empty or null selection returns a normal result holding an empty array, not an
            // error.
            var selected = doc.SelectedObjects();
            if (selected is null || selected.Count == 0)
                return new McpToolCallResult
                {
                    Content = { new McpContent { Text = "{\"selected\":[]}" } }
                };

            var results = new List<object>();

            // Objects are tested as component, then group, then parameter; any other selected kind
            // is skipped, so the list can be shorter than the selection.
            foreach (var obj in selected)
            {
                if (obj is IGH_Component comp)
                {
                    results.Add(SerializeSelectedComponent(comp));
                }
                else if (obj is GH_Group group)
                {
                    results.Add(SerializeSelectedGroup(group));
                }
                else if (obj is IGH_Param param)
                {
                    results.Add(SerializeSelectedParam(param));
                }
            }

            // Wrapped in a selected property so the shape matches the literal returned for an
            // empty selection.
            string json = JsonSerializer.Serialize(new { selected = results }, McpJsonOptions.Default);
            return new McpToolCallResult
            {
                Content = { new McpContent { Text = json } }
            };
        }

        /// <summary>
        /// Lists each input with its upstream wires and each output with its downstream wires; each
        /// wire end is the top-level owner's id plus the parameter name, which identifies the param
        /// on a component or the standalone param itself.
        /// </summary>
        private static object SerializeSelectedComponent(IGH_Component comp)
        {
            // Build input params
            var inputs = new List<object>();
            foreach (var input in comp.Params.Input)
            {
                // Sources are the parameters feeding this input; an input with no wires gives an
                // empty list.
                var sources = new List<object>();
                foreach (var source in input.Sources)
                    sources.Add(new
                    {
                        componentId = source.Attributes.GetTopLevel.DocObject.InstanceGuid,
                        paramName = source.Name
                    });

                // Access is the parameter's access mode as a string, which shows whether it takes
                // items, lists or trees.
                inputs.Add(new
                {
                    name = input.Name,
                    nickName = input.NickName,
                    type = input.TypeName,
                    access = input.Access.ToString(),
                    sources,
                    valueCount = input.VolatileDataCount
                });
            }

            // Build output params
            var outputs = new List<object>();
            // Recipients are the parameters that this output feeds.
            foreach (var output in comp.Params.Output)
            {
                var recipients = new List<object>();
                // Each recipient is named by its top-level owner's id, so a wire into another
                // component reports that component's id and the input's name.
                foreach (var recipient in output.Recipients)
                    recipients.Add(new
                    {
                        componentId = recipient.Attributes.GetTopLevel.DocObject.InstanceGuid,
                        paramName = recipient.Name
                    });

                outputs.Add(new
                {
                    name = output.Name,
                    nickName = output.NickName,
                    type = output.TypeName,
                    valueCount = output.VolatileDataCount,
                    recipients
                });
            }

            // Selection bounds
            var bounds = comp.Attributes?.Bounds ?? RectangleF.Empty;

            // enabled is true only when the component is not locked, and only the top-left corner
            // of the bounds is reported, which is 0,0 when there are no attributes.
            return new
            {
                instanceGuid = comp.InstanceGuid,
                kind = "component",
                name = comp.Name,
                nickName = comp.NickName,
                category = comp.Category,
                subCategory = comp.SubCategory,
                description = comp.Description,
                componentGuid = comp.ComponentGuid,
                enabled = comp.Locked == false,
                bounds = new { x = bounds.X, y = bounds.Y },
                inputs,
                outputs,
                messages = GetMessages(comp)
            };
        }

        /// <summary>
        /// Same layout as a component's input, plus a currentValue that only panels, sliders and
        /// toggles fill in; downstream recipients are not reported.
        /// </summary>
        private static object SerializeSelectedParam(IGH_Param param)
        {
            // Build sources
            var sources = new List<object>();
            // Sources are the upstream parameters wired into this parameter.
            foreach (var source in param.Sources)
                sources.Add(new
                {
                    componentId = source.Attributes.GetTopLevel.DocObject.InstanceGuid,
                    paramName = source.Name
                });

            // Selection bounds
            var bounds = param.Attributes?.Bounds ?? RectangleF.Empty;

            // kind distinguishes this entry from components and groups in the same selected array.
            return new
            {
                instanceGuid = param.InstanceGuid,
                kind = "parameter",
                name = param.Name,
                nickName = param.NickName,
                type = param.TypeName,
                enabled = param.Locked == false,
                bounds = new { x = bounds.X, y = bounds.Y },
                sources,
                valueCount = param.VolatileDataCount,
                currentValue = GetParamValue(param),
                messages = GetMessages(param)
            };
        }

        /// <summary>
        /// Lists the group's member ids without resolving them to objects; a null id list gives an
        /// empty members array.
        /// </summary>
        private static object SerializeSelectedGroup(GH_Group group)
        {
            // Collect member IDs
            var members = new List<Guid>();
            if (group.ObjectIDs is not null)
                foreach (var id in group.ObjectIDs)
                    members.Add(id);

            // The colour is null when it is empty, and alpha is dropped from the hex string.
            return new
            {
                instanceGuid = group.InstanceGuid,
                kind = "group",
                nickName = group.NickName,
                description = group.Description,
                color = group.Colour.IsEmpty ? null : $"#{group.Colour.R:X2}{group.Colour.G:X2}{group.Colour.B:X2}",
                members
            };
        }

        /// <summary>
        /// Returns null for every parameter type other than panel, slider and toggle.
        /// </summary>
        private static string? GetParamValue(IGH_Param param)
        {
            if (param is GH_Panel panel)
                return panel.UserText;
            // The slider value is formatted with the current culture, and the toggle value is
            // written as True or False.
            if (param is GH_NumberSlider slider)
                return slider.CurrentValue.ToString();
            if (param is GH_BooleanToggle toggle)
                return toggle.Value.ToString();
            return null;
        }

        /// <summary>
        /// Errors are listed before warnings in one list, each tagged with its level; the result is
        /// null when there are no messages or no object, so callers see null rather than an empty
        /// array.
        /// </summary>
        private static object? GetMessages(IGH_ActiveObject? obj)
        {
            if (obj is null) return null;

            var errors = new List<object>();
            // Only error and warning levels are collected; remarks are not included.
            foreach (var err in obj.RuntimeMessages(GH_RuntimeMessageLevel.Error))
                errors.Add(new { level = "error", text = err });

            foreach (var warn in obj.RuntimeMessages(GH_RuntimeMessageLevel.Warning))
                errors.Add(new { level = "warning", text = warn });

            return errors.Count > 0 ? errors : null;
        }
    }
}
