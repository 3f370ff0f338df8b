/*
 * Holds two kinds of resources: static ones keyed by exact URI, and templates kept in registration
 * order. Both list methods copy descriptive fields into their result types. ReadResource resolves
 * a URI by exact match first, then by the first template whose Matches accepts it, and returns
 * null when nothing matches.
 */
using System.Collections.Generic;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Registry of available MCP resources.
    /// </summary>
    internal class McpResourceRegistry
    {
        /// <summary>
        /// Keyed by URI, so registering the same URI again replaces the earlier resource.
        /// </summary>
        private readonly Dictionary<string, IMcpResource> _resources = new Dictionary<string, IMcpResource>();
        /// <summary>
        /// This is a list, not a map, because registration order decides which template wins when
        /// several match a URI.
        /// </summary>
        private readonly List<IMcpResourceTemplate> _templates = new List<IMcpResourceTemplate>();

        public void Register(IMcpResource resource) => _resources[resource.Uri] = resource;
        public void RegisterTemplate(IMcpResourceTemplate template) => _templates.Add(template);

        public McpResourceListResult ListResources()
        {
            var result = new McpResourceListResult();
            foreach (var resource in _resources.Values)
            {
                result.Resources.Add(new McpResourceDefinition
                {
                    Uri = resource.Uri,
                    Name = resource.Name,
                    Description = resource.Description,
                    MimeType = resource.MimeType,
                });
            }
            return result;
        }

        public McpResourceTemplateListResult ListResourceTemplates()
        {
            var result = new McpResourceTemplateListResult();
            foreach (var template in _templates)
            {
                result.ResourceTemplates.Add(new McpResourceTemplateDefinition
                {
                    UriTemplate = template.UriTemplate,
                    Name = template.Name,
                    Description = template.Description,
                    MimeType = template.MimeType,
                });
            }
            return result;
        }

        /// <summary>
        /// Read a resource by URI. Returns null if no resource matches.
        /// </summary>
        public McpResourceReadResult ReadResource(string uri)
        {
            // Static resources first
            if (_resources.TryGetValue(uri, out var resource))
            {
                // Each read wraps exactly one content item in the result's list.
                return new McpResourceReadResult
                {
                    Contents = new List<McpResourceContent> { resource.Read() },
                };
            }

            // Then templates
            foreach (var template in _templates)
            {
                // The first matching template wins, and later templates are not consulted.
                if (template.Matches(uri))
                {
                    return new McpResourceReadResult
                    {
                        Contents = new List<McpResourceContent> { template.Read(uri) },
                    };
                }
            }

            // HandleResourceRead turns this null into an unknown-resource error.
            return null;
        }
    }
}
