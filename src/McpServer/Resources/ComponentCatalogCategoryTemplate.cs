/*
 * Answers catalog reads for one Grasshopper category. The category is parsed from the URI suffix,
 * and matching component proxies from the running component server are listed as JSON. Matches
 * must accept a URI before Read is called, because Read cuts the prefix off by length without
 * checking it. BuildCategoryList filters the proxies and creates a throwaway instance of each kept
 * type to read its input and output parameter names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Grasshopper;
using Grasshopper.Kernel;

namespace Bedrock.McpServer.Resources;

/// <summary>
///     Category-specific component catalog resource.
///     Exposed as <c>grasshopper://component-catalog/{category}</c>; for example
///     <c>grasshopper://component-catalog/Maths</c>. Returns the catalog items
///     filtered to a single category (case-insensitive match). Smaller payload for
///     agents that only need to look at one part of the catalog.
/// </summary>
internal class ComponentCatalogCategoryTemplate : IMcpResourceTemplate
{
    /// <summary>
    /// Read relies on this constant's length to slice the category out, so it must equal
    /// UriTemplate up to the {category} placeholder.
    /// </summary>
    private const string Prefix = "grasshopper://component-catalog/";
    public string UriTemplate => "grasshopper://component-catalog/{category}";
    public string Name => "Component Catalog by Category";

    public string Description =>
        "Component catalog filtered to a single category (e.g., grasshopper://component-catalog/Maths). Returns only components in that category — much smaller than the full catalog.";

    public string MimeType => "application/json";

    /// <summary>
    /// The extra length check rejects the bare prefix. A URI of only slashes after the prefix still
    /// passes here and is rejected in Read.
    /// </summary>
    public bool Matches(string uri)
    {
        return uri != null
               && uri.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase)
               && uri.Length > Prefix.Length;
    }

    public McpResourceContent Read(string uri)
    {
        var category = uri.Substring(Prefix.Length).Trim('/');
        // Errors are returned as JSON text in a normal result rather than thrown, so the caller
        // always receives content for the URI.
        if (string.IsNullOrEmpty(category))
            return new McpResourceContent
                { Uri = uri, MimeType = MimeType, Text = "{\"error\": \"Missing category in URI\"}" };
        var server = Instances.ComponentServer;
        if (server == null)
            return new McpResourceContent
                { Uri = uri, MimeType = MimeType, Text = "{\"error\": \"Component server not available\"}" };
        // An unknown category is not an error: it produces an empty items list.
        var items = BuildCategoryList(server, category);
        var body = JsonSerializer.Serialize(new { category, items }, McpJsonOptions.Default);
        return new McpResourceContent { Uri = uri, MimeType = MimeType, Text = body };
    }

    private static List<object> BuildCategoryList(GH_ComponentServer server, string category)
    {
        // Only compiled and user objects that are not obsolete, and whose category equals the
        // requested one ignoring case, are listed.
        var proxies = server.ObjectProxies;
        if (proxies == null) return new List<object>();
        var result = new List<object>();
        foreach (var proxy in proxies)
        {
            if (proxy?.Desc == null) continue;
            if (proxy.Kind != GH_ObjectType.CompiledObject &&
                proxy.Kind != GH_ObjectType.UserObject) continue;
            if (proxy.Obsolete) continue;
            if (!string.Equals(proxy.Desc.Category, category, StringComparison.OrdinalIgnoreCase))
                continue;
            var item = new Dictionary<string, object>
            {
                ["guid"] = proxy.Guid.ToString(),
                ["name"] = proxy.Desc.Name,
                ["subCategory"] = proxy.Desc.SubCategory ?? ""
            };
            // Optional keys are left out instead of being set to empty. "nick" appears only when
            // it differs from the name, and "description" only when it is non-empty. "subCategory"
            // is always present, using "" when missing.
            if (!string.IsNullOrEmpty(proxy.Desc.NickName) &&
                proxy.Desc.NickName != proxy.Desc.Name)
                item["nick"] = proxy.Desc.NickName;
            if (!string.IsNullOrEmpty(proxy.Desc.Description))
                item["description"] = proxy.Desc.Description;
            try
            {
                // A new instance is emitted only to read its parameter names. Types that are not
                // IGH_Component, or that throw while being created, are still listed, just without
                // "in" and "out".
                if (server.EmitObject(proxy.Guid) is IGH_Component inst)
                {
                    if (inst.Params.Input.Count > 0)
                        item["in"] = inst.Params.Input.Select(p => p.Name).ToArray();
                    if (inst.Params.Output.Count > 0)
                        item["out"] = inst.Params.Output.Select(p => p.Name).ToArray();
                }
            }
            catch
            {
                /* skip params on failure */
            }

            // Items are added in the order the server's proxies are enumerated; no sorting is
            // applied.
            result.Add(item);
        }

        return result;
    }
}
