/*
 * Searches installed component types by name and returns their descriptions along with parameter
 * lists. Execute passes the query, the optional category and the result limit, 10 when omitted, to
 * ComponentResolver.Search. For each match it emits a throwaway instance to read its input and
 * output parameters. The list is serialized with McpJsonOptions.Default and returned as a single
 * text content item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Grasshopper;
using Grasshopper.Kernel;

namespace Bedrock.McpServer.Tools
{
    internal class FindComponentTypeTool : McpToolBase<FindComponentTypeInput>
    {
        public override string Name => "find_component_type";
        public override string Description =>
            "Searches the installed Grasshopper component library by name. Returns matching component types " +
            "with their GUIDs, categories, and input/output parameter names. Supports fuzzy matching. " +
            "**Tip**: edit_graph accepts component names directly — use find_component_type only when " +
            "you need to browse, disambiguate, or discover what's available in a category. " +
            "Example: {\"query\":\"Circle\",\"category\":\"Curve\",\"maxResults\":5}";

        public override McpInputSchema InputSchema => new()
        {
            Properties =
            {
                ["query"] = new McpPropertySchema { Type = "string", Description = "Component name to search for (e.g. 'Construct Point', 'List Length', 'Divide Curve')" },
                ["category"] = new McpPropertySchema { Type = "string", Description = "Optional category filter (e.g. 'Maths', 'Curve', 'Surface')" },
                ["maxResults"] = new McpPropertySchema { Type = "integer", Description = "Maximum results to return (default: 10)" }
            },
            Required = new List<string> { "query" }
        };

        protected override McpToolCallResult Execute(FindComponentTypeInput input)
        {
            // Whitespace-only queries are rejected as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(input.Query))
                return McpToolHelper.Error("Missing 'query' parameter");

            // Only a missing maxResults is replaced; any supplied value goes straight to Search.
            var matches = ComponentResolver.Search(input.Query, input.Category, input.MaxResults ?? 10);

            // Each entry carries the type guid that edit_graph accepts as componentTypeId, plus
            // the match score.
            var output = matches.Select(m =>
            {
                var proxy = m.Proxy;
                var entry = new Dictionary<string, object?>
                {
                    ["componentTypeId"] = proxy.Guid.ToString(),
                    ["name"] = proxy.Desc.Name,
                    ["nickName"] = proxy.Desc.NickName,
                    ["category"] = proxy.Desc.Category,
                    ["subCategory"] = proxy.Desc.SubCategory,
                    ["description"] = proxy.Desc.Description,
                    ["matchScore"] = m.Score
                };

                try
                {
                    // An instance is emitted only to read its parameters and is never added to a
                    // document. If emission throws, or the object is not an IGH_Component, the
                    // entry keeps no inputs/outputs keys but is still returned.
                    var obj = Instances.ComponentServer.EmitObject(proxy.Guid);
                    if (obj is IGH_Component comp)
                    {
                        // Inputs also report their access mode as text; outputs list only name and
                        // type.
                        entry["inputs"] = comp.Params.Input.Select(p => new
                        {
                            name = p.Name,
                            type = p.TypeName,
                            access = p.Access.ToString()
                        }).ToArray();
                        entry["outputs"] = comp.Params.Output.Select(p => new
                        {
                            name = p.Name,
                            type = p.TypeName
                        }).ToArray();
                    }
                }
                catch { }

                return entry;
            }).ToList();

            // Count repeats the list length so callers can see how many results came back without
            // counting them.
            var json = JsonSerializer.Serialize(new
            {
                Results = output,
                Count = output.Count
            }, McpJsonOptions.Default);

            return new McpToolCallResult
            {
                Content = { new McpContent { Text = json } }
            };
        }
    }
}
