namespace Bedrock.McpServer
{
    /// <summary>
    /// Base interface for MCP static resources. Resources are readable data
    /// that an LLM client can discover and fetch via resources/list and
    /// resources/read.
    ///
    /// Use IMcpResourceTemplate for resources with variable URIs.
    ///
    /// See: https://modelcontextprotocol.io/specification/2025-03-26/server/resources
    /// </summary>
    internal interface IMcpResource
    {
        /// <summary>Unique URI for this resource (e.g. "grasshopper://info").</summary>
        string Uri { get; }

        /// <summary>Human-readable name shown in resources/list.</summary>
        string Name { get; }

        /// <summary>Description of what this resource contains.</summary>
        string Description { get; }

        /// <summary>MIME type of the content (e.g. "application/json", "text/plain").</summary>
        string MimeType { get; }

        /// <summary>
        /// Read the current content of this resource.
        /// Called when an MCP client sends resources/read with this URI.
        /// </summary>
        McpResourceContent Read();
    }
}
