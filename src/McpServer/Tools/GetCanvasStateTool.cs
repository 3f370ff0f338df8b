/*
 * Builds a JSON snapshot of the active Grasshopper canvas for a tool call, in either a light
 * summary shape or a full shape with parameters, wiring and groups. Execute resolves the filter
 * inputs into GUID sets, then makes one pass over the document's objects: each candidate goes
 * through PassesFilters, and survivors are serialized until the MaxComponents cap is reached. In
 * full mode a second pass walks input sources and keeps only the wires whose two ends were both
 * returned in the first pass. Groups skip the filters entirely and appear only in full mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.Json;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Bedrock.McpServer.Tools
{
    /// <summary>
    /// Typed tool: the base class hands Execute an already-built GetCanvasStateInput, and this
    /// class only reads the document and shapes the response.
    /// </summary>
    internal class GetCanvasStateTool : McpToolBase<GetCanvasStateInput>
    {
        /// <summary>
        /// Tool identifier that clients use to call this tool; renaming it breaks existing callers.
        /// </summary>
        public override string Name => "get_canvas_state";

        /// <summary>
        /// Guidance text shown to the calling client; keep the listed filters in step with
        /// PassesFilters and the schema below.
        /// </summary>
        public override string Description =>
            "Returns the graph state of the active Grasshopper document as JSON. " +
            "**Start with detail='summary'** to get a lightweight overview (id, name, nickname, position only — no params or connections), then use detail='full' with componentIds for specific components you need to inspect. " +
            "Filters: componentIds (specific GUIDs), selection (selected objects only), category (e.g. 'Maths'), nameFilter (substring match on name/nickname), hasErrors (only components with runtime errors), region ({minX,minY,maxX,maxY} bounding box), maxComponents (cap on returned components). " +
            "Example: {\"detail\":\"summary\"} for topology overview, or {\"detail\":\"full\",\"componentIds\":[\"<guid1>\",\"<guid2>\"]} for specific component details.";

        /// <summary>
        /// A new schema object is built on every read. No property is required, so an empty call
        /// returns a summary of every component and parameter.
        /// </summary>
        public override McpInputSchema InputSchema => new McpInputSchema
        {
            Properties = new Dictionary<string, McpPropertySchema>
            {
                ["detail"] = new McpPropertySchema
                {
                    Type = "string",
                    Description = "Detail level: 'summary' (default — lightweight: id, name, nickname, position only) or 'full' (includes params, connections, groups, runtime messages). Start with summary, then use full+componentIds for specific components.",
                    Enum = new List<string> { "summary", "full" }
                },
                ["componentIds"] = new McpPropertySchema
                {
                    Type = "array",
                    Description = "Optional: only return these specific components (by instanceGuid). Connections between the listed components are included in full mode.",
                    Items = new McpPropertySchema { Type = "string" }
                },
                ["selection"] = new McpPropertySchema
                {
                    Type = "boolean",
                    Description = "Optional: if true, only return currently selected objects"
                },
                ["category"] = new McpPropertySchema
                {
                    Type = "string",
                    Description = "Optional: filter components by category (e.g. 'Maths', 'Surface', 'Params')"
                },
                ["nameFilter"] = new McpPropertySchema
                {
                    Type = "string",
                    Description = "Optional: substring match on component name or nickname (case-insensitive)"
                },
                ["hasErrors"] = new McpPropertySchema
                {
                    Type = "boolean",
                    Description = "Optional: if true, only return components that have runtime errors"
                },
                ["region"] = new McpPropertySchema
                {
                    Type = "object",
                    Description = "Optional: bounding box filter { minX, minY, maxX, maxY }. Only returns objects whose position falls within this rectangle."
                },
                ["maxComponents"] = new McpPropertySchema
                {
                    Type = "integer",
                    Description = "Optional: maximum number of components to return. If the document has more matching components, the response is truncated."
                },
                ["fields"] = new McpPropertySchema
                {
                    Type = "array",
                    Description = "Optional (full mode only): limit which fields are returned per component. Available: 'id', 'name', 'nickName', 'category', 'position', 'inputs', 'outputs', 'runtimeMessages', 'description', 'componentGuid', 'isEnabled'. If omitted, all fields are returned. Example: [\"id\",\"name\",\"inputs\",\"runtimeMessages\"]",
                    Items = new McpPropertySchema { Type = "string" }
                }
            },
            Required = null
        };

        /// <summary>
        /// Returns an error result when no canvas is open; otherwise returns a single text content
        /// item holding the serialized dictionary.
        /// </summary>
        protected override McpToolCallResult Execute(GetCanvasStateInput input)
        {
            // Both the canvas and its document may be absent, for example before any file is
            // opened, so the null-conditional covers both.
            var doc = Instances.ActiveCanvas?.Document;
            if (doc == null)
                return McpToolHelper.Error("No active Grasshopper document");

            // Any value other than a case-insensitive "full", including null or a misspelling,
            // falls back to summary mode.
            bool isSummary = !string.Equals(input.Detail, "full", StringComparison.OrdinalIgnoreCase);

            // Summary mode has fixed fields — ignore fields filter/flags
            bool hasFieldsFilter = !isSummary && input.Fields != null && input.Fields.Count > 0;
            // Reported back as document.filtered; MaxComponents and Fields are not counted as
            // filters here, so a capped or trimmed response can still say filtered=false.
            bool filtered = (input.ComponentIds != null && input.ComponentIds.Count > 0)
                || (input.Selection == true)
                || !string.IsNullOrEmpty(input.Category)
                || !string.IsNullOrEmpty(input.NameFilter)
                || input.HasErrors == true
                || input.Region != null;

            // Lookups are case-insensitive, so "NICKNAME" matches the "nickName" check in the
            // serializers.
            var fieldFilter = hasFieldsFilter ? new HashSet<string>(input.Fields, StringComparer.OrdinalIgnoreCase) : null;
            // The serializers write id and type in every case; adding them here keeps the
            // requested set in line with what is emitted.
            if (fieldFilter != null) { fieldFilter.Add("id"); fieldFilter.Add("type"); }

            // Build per-component filter set
            HashSet<Guid> idFilter = null;
            // Strings that fail Guid.TryParse are dropped silently; if every entry is invalid the
            // set is empty and no component or parameter passes.
            if (input.ComponentIds != null && input.ComponentIds.Count > 0)
            {
                idFilter = new HashSet<Guid>();
                foreach (var idStr in input.ComponentIds)
                    if (Guid.TryParse(idStr, out var gid)) idFilter.Add(gid);
            }

            // When selection is requested with nothing selected, the set stays empty and the
            // response lists no components.
            HashSet<Guid> selectedGuids = null;
            if (input.Selection == true)
            {
                selectedGuids = new HashSet<Guid>();
                // Selected objects are reduced to their instance GUIDs so the filter is a plain
                // set lookup.
                var selected = doc.SelectedObjects();
                if (selected != null)
                    foreach (var so in selected)
                        selectedGuids.Add(so.InstanceGuid);
            }

            var componentList = new List<object>();
            var connectionList = new List<object>();
            var groupList = new List<object>();
            var includedComponentGuids = new HashSet<Guid>();
            // With no cap the limit is int.MaxValue. A cap of 0 or below returns no components and
            // flags truncation as soon as one object matches.
            int effectiveMax = input.MaxComponents ?? int.MaxValue;
            bool truncated = false;

            // First pass: objects are visited in document order, so a truncated response keeps the
            // earliest matching objects.
            foreach (var obj in doc.Objects)
            {
                // Handle groups separately
                if (obj is GH_Group group)
                {
                    // Groups are added before the filters and the cap run, so full mode lists
                    // every group in the document whatever filters were given.
                    if (!isSummary)
                        groupList.Add(SerializeGroup(group));
                    continue;
                }

                // Apply filters
                if (!PassesFilters(obj, idFilter, selectedGuids, input))
                    continue;

                // The cap is checked only after an object passes the filters, so truncated means
                // at least one more match existed. Example: cap 2 with three matches yields two
                // entries and truncated=true, while exactly two matches yields no flag.
                if (componentList.Count >= effectiveMax)
                {
                    truncated = true;
                    break;
                }

                // SerializeSummary and SerializeFull return null only for objects that are neither
                // components nor parameters, which PassesFilters has already removed.
                if (isSummary)
                    componentList.Add(SerializeSummary(obj));
                else
                    componentList.Add(SerializeFull(obj, fieldFilter));

                // This set is the basis for connection collection, so wires are reported only
                // between objects that were actually returned.
                includedComponentGuids.Add(obj.InstanceGuid);
            }

            // Collect connections between included components (full mode only)
            if (!isSummary)
            {
                // Second pass, run after the set of included GUIDs is complete, so a wire is found
                // no matter which end comes first in document order.
                foreach (var obj in doc.Objects)
                {
                    // For a component, the wires are found through each input parameter's Sources;
                    // the upstream end is resolved to whatever top-level object owns the source.
                    if (obj is IGH_Component comp && includedComponentGuids.Contains(comp.InstanceGuid))
                    {
                        foreach (var inputParam in comp.Params.Input)
                        {
                            foreach (var source in inputParam.Sources)
                            {
                                // For a component output, the top-level object is the owning
                                // component; for a standalone parameter it is the parameter
                                // itself. Sources whose owner was filtered out or capped away are
                                // skipped.
                                var sourceParent = source.Attributes?.GetTopLevel?.DocObject;
                                if (sourceParent != null && includedComponentGuids.Contains(sourceParent.InstanceGuid))
                                {
                                    connectionList.Add(new
                                    {
                                        from = new
                                        {
                                            component = sourceParent.InstanceGuid,
                                            param = source.Name,
                                            paramIndex = GetParamIndex(source)
                                        },
                                        to = new
                                        {
                                            component = comp.InstanceGuid,
                                            param = inputParam.Name,
                                            paramIndex = comp.Params.Input.IndexOf(inputParam)
                                        }
                                    });
                                }
                            }
                        }
                    }
                    else if (obj is IGH_Param param && !(obj is IGH_Component) && includedComponentGuids.Contains(param.InstanceGuid))
                    {
                        // A standalone parameter is its own single input, so the target index is
                        // written as 0.
                        foreach (var source in param.Sources)
                        {
                            // Same owner resolution as the component branch; both ends must be in
                            // the returned set.
                            var sourceParent = source.Attributes?.GetTopLevel?.DocObject;
                            if (sourceParent != null && includedComponentGuids.Contains(sourceParent.InstanceGuid))
                            {
                                connectionList.Add(new
                                {
                                    from = new
                                    {
                                        component = sourceParent.InstanceGuid,
                                        param = source.Name,
                                        paramIndex = GetParamIndex(source)
                                    },
                                    to = new
                                    {
                                        component = param.InstanceGuid,
                                        param = param.Name,
                                        paramIndex = 0
                                    }
                                });
                            }
                        }
                    }
                }

                if (filtered)
                    groupList = groupList.Where(_ => true).ToList();
            }

            // objectCount is the document's own total, taken before any filtering, while
            // returnedComponentCount counts only the entries produced by the first pass.
            var result = new Dictionary<string, object>
            {
                ["document"] = new
                {
                    displayName = doc.DisplayName,
                    objectCount = doc.ObjectCount,
                    detail = isSummary ? "summary" : "full",
                    filtered = filtered,
                    returnedComponentCount = componentList.Count
                },
                ["components"] = componentList
            };

            // Summary responses omit the connections and groups keys entirely rather than sending
            // empty arrays.
            if (!isSummary)
            {
                result["connections"] = connectionList;
                result["groups"] = groupList;
            }

            // The truncated key appears only when the cap cut the list short; clients should treat
            // its absence as false.
            if (truncated)
                result["truncated"] = true;

            // The shared serializer options govern naming and formatting; the anonymous property
            // names above become the JSON keys.
            string json = JsonSerializer.Serialize(result, McpJsonOptions.Default);

            // Content is filled by a collection initializer, which adds to the list the result
            // object already holds.
            return new McpToolCallResult
            {
                Content = { new McpContent { Text = json } }
            };
        }

        // ── Filter predicate ───────────────────────────────────

        private static bool PassesFilters(IGH_DocumentObject obj,
            HashSet<Guid> idFilter, HashSet<Guid> selectedGuids,
            GetCanvasStateInput input)
        {
            // Only components and params are listed
            if (!(obj is IGH_Component) && !(obj is IGH_Param))
                return false;

            // Each check that follows returns false as soon as it fails, so an object must satisfy
            // every filter that was given, combined with AND.
            if (idFilter != null && !idFilter.Contains(obj.InstanceGuid))
                return false;

            if (selectedGuids != null && !selectedGuids.Contains(obj.InstanceGuid))
                return false;

            // The category must match exactly, ignoring case; it is not a substring match like
            // nameFilter.
            if (!string.IsNullOrEmpty(input.Category))
            {
                string cat = null;
                if (obj is IGH_Component comp) cat = comp.Category;
                else if (obj is IGH_Param p)
                {
                    // A parameter attached to a component takes that component's category; a
                    // free-floating parameter is treated as category "Params".
                    if (p.Attributes?.GetTopLevel?.DocObject is IGH_Component parentComp)
                        cat = parentComp.Category;
                    else
                        cat = "Params";
                }
                // A component whose category is null never matches a category filter.
                if (cat == null || !cat.Equals(input.Category, StringComparison.OrdinalIgnoreCase))
                    return false;
            }

            // Null names are treated as empty strings, so they never match a non-empty filter;
            // matching either the name or the nickname is enough.
            if (!string.IsNullOrEmpty(input.NameFilter))
            {
                string name = obj.Name ?? "";
                string nick = obj.NickName ?? "";
                if (name.IndexOf(input.NameFilter, StringComparison.OrdinalIgnoreCase) < 0 &&
                    nick.IndexOf(input.NameFilter, StringComparison.OrdinalIgnoreCase) < 0)
                    return false;
            }

            // Only error-level messages count here; warnings alone do not make an object pass.
            if (input.HasErrors == true)
            {
                // Objects that cannot report runtime messages are excluded whenever the error
                // filter is on.
                if (obj is IGH_ActiveObject ao)
                {
                    var errors = ao.RuntimeMessages(GH_RuntimeMessageLevel.Error);
                    if (errors == null || errors.Count == 0) return false;
                }
                else return false;
            }

            // Region matching uses the centre of the object's bounds, with all four edges
            // inclusive.
            if (input.Region != null)
            {
                // Objects without attributes, or with empty bounds, are excluded whenever a region
                // is given.
                var b = obj.Attributes?.Bounds ?? RectangleF.Empty;
                if (b.IsEmpty) return false;
                // Example: bounds X=100, Y=50, W=40, H=20 give a centre of (120, 60), which passes
                // a region of 0..120 by 0..60 because the edges are inclusive.
                var center = new PointF(b.X + b.Width / 2f, b.Y + b.Height / 2f);
                if (center.X < input.Region.MinX || center.X > input.Region.MaxX ||
                    center.Y < input.Region.MinY || center.Y > input.Region.MaxY)
                    return false;
            }

            return true;
        }

        // ── Serializers ────────────────────────────────────────

        private static object SerializeSummary(IGH_DocumentObject obj)
        {
            // The position is the top-left corner of the bounds, not the centre used by the region
            // filter; it is (0,0) when there are no attributes.
            var bounds = obj.Attributes?.Bounds ?? RectangleF.Empty;

            // Components report parameter counts and an error flag but no parameter detail, which
            // keeps summary entries small.
            if (obj is IGH_Component comp)
            {
                return new
                {
                    id = comp.InstanceGuid,
                    type = "component",
                    name = comp.Name,
                    nickName = comp.NickName,
                    category = comp.Category,
                    position = new { x = bounds.X, y = bounds.Y },
                    inputCount = comp.Params.Input.Count,
                    outputCount = comp.Params.Output.Count,
                    hasError = HasErrors(comp)
                };
            }

            // Parameters report their stored value instead of counts; the value is null unless the
            // parameter is a panel, slider or toggle.
            if (obj is IGH_Param param)
            {
                return new
                {
                    id = param.InstanceGuid,
                    type = "parameter",
                    name = param.Name,
                    nickName = param.NickName,
                    position = new { x = bounds.X, y = bounds.Y },
                    value = GetParamValue(param),
                    hasError = HasErrors(param)
                };
            }

            // Reached only for object kinds that PassesFilters already rejects.
            return null;
        }

        /// <summary>
        /// Dispatches on the object kind; fieldFilter is null when every field should be written.
        /// </summary>
        private static object SerializeFull(IGH_DocumentObject obj, HashSet<string> fieldFilter)
        {
            if (obj is IGH_Component comp)
                return SerializeComponent(comp, fieldFilter);

            if (obj is IGH_Param param)
                return SerializeParam(param, fieldFilter);

            return null;
        }

        /// <summary>
        /// Keys are added in a fixed order, and each optional group is written only when it was
        /// requested or when no filter was given.
        /// </summary>
        private static object SerializeComponent(IGH_Component comp, HashSet<string> fieldFilter)
        {
            var dict = new Dictionary<string, object>
            {
                ["id"] = comp.InstanceGuid,
                ["type"] = "component"
            };

            // isAll short-circuits each check, so fieldFilter is never dereferenced when it is
            // null.
            bool isAll = fieldFilter == null;

            if (isAll || fieldFilter.Contains("name")) dict["name"] = comp.Name;
            if (isAll || fieldFilter.Contains("nickName")) dict["nickName"] = comp.NickName;
            if (isAll || fieldFilter.Contains("category")) { dict["category"] = comp.Category; dict["subCategory"] = comp.SubCategory; }
            if (isAll || fieldFilter.Contains("description")) dict["description"] = comp.Description;
            if (isAll || fieldFilter.Contains("componentGuid")) dict["componentGuid"] = comp.ComponentGuid;
            // isEnabled is the inverse of Locked, so a locked component reports false.
            if (isAll || fieldFilter.Contains("isEnabled")) dict["isEnabled"] = !comp.Locked;

            if (isAll || fieldFilter.Contains("position"))
            {
                // As in summary mode, the position is the top-left of the bounds and falls back to
                // (0,0).
                var bounds = comp.Attributes?.Bounds ?? RectangleF.Empty;
                dict["position"] = new { x = bounds.X, y = bounds.Y };
            }

            if (isAll || fieldFilter.Contains("inputs"))
            {
                var inputs = new List<object>();
                // Input entries carry no index; their list position matches the paramIndex used in
                // connection entries.
                foreach (var p in comp.Params.Input)
                    inputs.Add(new
                    {
                        name = p.Name,
                        nickName = p.NickName,
                        type = p.TypeName,
                        access = p.Access.ToString(),
                        sourceCount = p.SourceCount,
                        hasData = p.VolatileDataCount > 0
                    });
                dict["inputs"] = inputs;
            }

            if (isAll || fieldFilter.Contains("outputs"))
            {
                var outputs = new List<object>();
                foreach (var p in comp.Params.Output)
                    outputs.Add(new
                    {
                        name = p.Name,
                        nickName = p.NickName,
                        type = p.TypeName,
                        dataCount = p.VolatileDataCount
                    });
                dict["outputs"] = outputs;
            }

            // The runtimeMessages key is omitted when the component has no errors or warnings,
            // even if it was requested.
            if (isAll || fieldFilter.Contains("runtimeMessages"))
            {
                var messages = GetMessages(comp);
                if (messages != null) dict["runtimeMessages"] = messages;
            }

            return dict;
        }

        /// <summary>
        /// Unlike components, parameters honour "typeName" in the field filter, and they ignore
        /// "category", "inputs", "outputs" and "description".
        /// </summary>
        private static object SerializeParam(IGH_Param param, HashSet<string> fieldFilter)
        {
            var dict = new Dictionary<string, object>
            {
                ["id"] = param.InstanceGuid,
                ["type"] = "parameter"
            };

            bool isAll = fieldFilter == null;

            // Behaves the same as the isAll checks on the lines below.
            if (fieldFilter == null || fieldFilter.Contains("name")) dict["name"] = param.Name;
            if (isAll || fieldFilter.Contains("nickName")) dict["nickName"] = param.NickName;
            // The name requested here is "typeName", not "type", because "type" already holds the
            // object kind.
            if (isAll || fieldFilter.Contains("typeName")) dict["typeName"] = param.TypeName;
            if (isAll || fieldFilter.Contains("componentGuid")) dict["componentGuid"] = param?.ComponentGuid;
            if (isAll || fieldFilter.Contains("isEnabled")) dict["isEnabled"] = param == null || !param.Locked;

            if (isAll || fieldFilter.Contains("position"))
            {
                var bounds = param.Attributes?.Bounds ?? RectangleF.Empty;
                dict["position"] = new { x = bounds.X, y = bounds.Y };
            }

            // For params, also include source/data info and stored value
            if (isAll)
            {
                // Source count, data count and stored value have no field name of their own, so
                // they appear only when no field filter is given.
                dict["sourceCount"] = param.SourceCount;
                dict["dataCount"] = param.VolatileDataCount;
                dict["value"] = GetParamValue(param);
            }

            if (isAll || fieldFilter.Contains("runtimeMessages"))
            {
                var messages = GetMessages(param);
                if (messages != null) dict["runtimeMessages"] = messages;
            }

            return dict;
        }

        // Reads the current stored value of a panel / slider / toggle as a string.
        // Returns null for any other param type.
        private static string GetParamValue(IGH_Param param)
        {
            // A panel's user text is returned as typed.
            if (param is GH_Panel panel)
                return panel.UserText;
            // Slider values and toggle booleans go through ToString, so their text form depends on
            // the value type's default formatting.
            if (param is GH_NumberSlider slider)
                return slider.CurrentValue.ToString();
            if (param is GH_BooleanToggle toggle)
                return toggle.Value.ToString();
            return null;
        }

        /// <summary>
        /// The group's nickname is reported as its name, and its member list is copied as-is
        /// without checking it against any filter.
        /// </summary>
        private static object SerializeGroup(GH_Group group)
        {
            var componentIds = new List<Guid>();
            // A null member list gives an empty componentIds array rather than a missing key.
            if (group.ObjectIDs != null)
                foreach (var id in group.ObjectIDs)
                    componentIds.Add(id);

            var bounds = group.Attributes?.Bounds ?? RectangleF.Empty;

            // The colour is null only for an uninitialised Color; any set colour, including black,
            // becomes hex text.
            return new
            {
                id = group.InstanceGuid,
                type = "group",
                name = group.NickName,
                description = group.Description,
                color = group.Colour.IsEmpty ? null : ColorToHex(group.Colour),
                position = new { x = bounds.X, y = bounds.Y },
                componentIds = componentIds
            };
        }

        /// <summary>
        /// Collects error and then warning messages into one list; messages at other levels are not
        /// included.
        /// </summary>
        private static object GetMessages(IGH_ActiveObject obj)
        {
            if (obj == null) return null;

            var messages = new List<object>();

            // Errors come first in the list, so clients can read the most severe messages at the
            // front.
            var errors = obj.RuntimeMessages(GH_RuntimeMessageLevel.Error);
            if (errors != null)
                foreach (var e in errors)
                    messages.Add(new { level = "error", text = e });

            var warnings = obj.RuntimeMessages(GH_RuntimeMessageLevel.Warning);
            if (warnings != null)
                foreach (var w in warnings)
                    messages.Add(new { level = "warning", text = w });

            // Returns null instead of an empty list so that callers can leave the key out.
            return messages.Count > 0 ? messages : null;
        }

        /// <summary>
        /// True only when at least one error-level message exists; warnings do not count.
        /// </summary>
        private static bool HasErrors(IGH_ActiveObject obj)
        {
            if (obj == null) return false;
            var errors = obj.RuntimeMessages(GH_RuntimeMessageLevel.Error);
            return errors != null && errors.Count > 0;
        }

        /// <summary>
        /// Gives a source parameter's position among its owning component's outputs, which matches
        /// the order of the outputs list in full serialization.
        /// </summary>
        private static int GetParamIndex(IGH_Param source)
        {
            var parent = source.Attributes?.GetTopLevel?.DocObject;
            // IndexOf returns -1 if the source is not among the owner's outputs.
            if (parent is IGH_Component comp)
                return comp.Params.Output.IndexOf(source);
            // A standalone parameter has a single output slot, reported as index 0.
            return 0;
        }

        /// <summary>
        /// Formats red, green and blue as two-digit uppercase hex and drops alpha; for example
        /// R=255, G=128, B=0 gives "#FF8000".
        /// </summary>
        private static string ColorToHex(Color c)
        {
            return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
        }
    }
}
