/*
 * Builds a JSON catalog of installed Grasshopper components, grouped by the library that supplies
 * them, and returns it as a read-only MCP resource. Read gets the global component server and
 * passes it to BuildPluginCatalog. That method groups the object proxies by library GUID and adds
 * library metadata. It then calls BuildComponentEntry for each proxy, which creates a temporary
 * instance to read parameter names. Nothing is cached, so each read scans the server again and
 * instantiates every listed component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Grasshopper.Kernel;

namespace Bedrock.McpServer.Resources
{
    /// <summary>
    /// MCP Resource: Exposes a structured catalog of all installed Grasshopper components
    /// grouped by plugin with their input/output parameter names. This enables the LLM to
    /// discover any component in any plugin installation without calling find_component_type
    /// repeatedly. Indexed by plugin → components.
    /// </summary>
    internal class ComponentCatalogResource : IMcpResource
    {
        public string Uri => "grasshopper://component-catalog";
        public string Name => "Component Catalog";
        public string Description =>
            "Complete list of all installed Grasshopper components grouped by plugin, " +
            "with plugin version/author, component GUIDs, names, categories, and input/output parameter names. " +
            "Use this to plan which components to use in edit_graph without calling find_component_type.";
        public string MimeType => "application/json";

        public McpResourceContent Read()
        {
            var server = Grasshopper.Instances.ComponentServer;
            // When the component server is missing, the resource still returns content, with a
            // fixed JSON error object as the text instead of a catalog.
            if (server == null)
            {
                return new McpResourceContent
                {
                    Uri = Uri,
                    MimeType = MimeType,
                    Text = "{\"error\": \"Component server not available\"}"
                };
            }

            // Wrapping the array in an object gives a top-level "plugins" key rather than a bare
            // array.
            var result = new
            {
                plugins = BuildPluginCatalog(server)
            };

            var json = JsonSerializer.Serialize(result, McpJsonOptions.Default);
            return new McpResourceContent
            {
                Uri = Uri,
                MimeType = MimeType,
                Text = json
            };
        }

        private static object BuildPluginCatalog(GH_ComponentServer server)
        {
            // A null proxy collection gives an empty array, so the caller still serializes a
            // "plugins" key.
            var objectProxies = server.ObjectProxies;
            if (objectProxies == null)
                return Array.Empty<object>();

            // Libraries are indexed by Id, and a later library with the same Id replaces an
            // earlier one.
            var libraryLookup = new Dictionary<Guid, GH_AssemblyInfo>();
            foreach (var lib in server.Libraries)
            {
                if (lib != null) libraryLookup[lib.Id] = lib;
            }

            // Components are grouped by the library GUID their proxy reports, whether or not that
            // GUID appears in the library lookup.
            var pluginComponents = new Dictionary<Guid, List<IGH_ObjectProxy>>();
            foreach (var proxy in objectProxies)
            {
                // Proxies without a description are dropped, since every entry below reads
                // Desc.Name.
                if (proxy == null || proxy.Desc == null) continue;
                // Only compiled objects and user objects are kept, so any other proxy kind is
                // excluded, as are obsolete components.
                if (proxy.Kind != GH_ObjectType.CompiledObject && proxy.Kind != GH_ObjectType.UserObject) continue;
                if (proxy.Obsolete) continue;

                var libId = proxy.LibraryGuid;
                if (!pluginComponents.TryGetValue(libId, out var list))
                {
                    list = new List<IGH_ObjectProxy>();
                    pluginComponents[libId] = list;
                }
                list.Add(proxy);
            }

            return pluginComponents
                .Select(kvp =>
                {
                    // TryGetValue leaves lib null for an unmatched GUID, so that group is named
                    // "Unknown" and has no version or author keys.
                    libraryLookup.TryGetValue(kvp.Key, out var lib);
                    var entry = new Dictionary<string, object>
                    {
                        ["libraryId"] = kvp.Key.ToString(),
                        ["name"] = lib?.Name ?? "Unknown",
                        ["componentCount"] = kvp.Value.Count
                    };
                    if (!string.IsNullOrEmpty(lib?.Version)) entry["version"] = lib.Version;
                    if (!string.IsNullOrEmpty(lib?.AuthorName)) entry["author"] = lib.AuthorName;
                    // Components within a library are sorted by display name, and libraries are
                    // then sorted by their resolved name, so "Unknown" groups sort alphabetically
                    // among the rest.
                    entry["components"] = kvp.Value
                        .OrderBy(p => p.Desc.Name)
                        .Select(p => BuildComponentEntry(server, p))
                        .ToArray();
                    return entry;
                })
                .OrderBy(p => p["name"]?.ToString())
                .ToArray();
        }

        /// <summary>
        /// Produces one component record: GUID, name, category and subcategory, plus optional
        /// nickname and input/output parameter name arrays.
        /// </summary>
        private static object BuildComponentEntry(GH_ComponentServer server, IGH_ObjectProxy proxy)
        {
            var entry = new Dictionary<string, object>
            {
                ["guid"] = proxy.Guid.ToString(),
                ["name"] = proxy.Desc.Name,
                ["category"] = proxy.Desc.Category ?? "Uncategorized",
                ["subCategory"] = proxy.Desc.SubCategory ?? ""
            };

            // The nickname is written only when it is non-empty and differs from the full name,
            // which keeps the payload smaller.
            if (!string.IsNullOrEmpty(proxy.Desc.NickName) && proxy.Desc.NickName != proxy.Desc.Name)
                entry["nick"] = proxy.Desc.NickName;

            try
            {
                // A new instance is created only to read its parameter lists, and non-component
                // objects such as standalone parameters get no "in" or "out" keys.
                var emitted = server.EmitObject(proxy.Guid);
                if (emitted is IGH_Component comp)
                {
                    // Input parameter names only
                    if (comp.Params.Input.Count > 0)
                    {
                        entry["in"] = comp.Params.Input
                            .Select(p => p.Name)
                            .ToArray();
                    }
                    // Output parameter names only
                    if (comp.Params.Output.Count > 0)
                    {
                        entry["out"] = comp.Params.Output
                            .Select(p => p.Name)
                            .ToArray();
                    }
                }
            }
            catch
            {
                // Some components can't be instantiated during resource read
                // Silently skip param details — the component still shows in the catalog
            }

            return entry;
        }
    }
}
