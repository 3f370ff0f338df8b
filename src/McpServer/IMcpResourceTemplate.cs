namespace Bedrock.McpServer
{
    /// <summary>
    /// Interface for MCP resource templates — resources whose URI contains
    /// a variable placeholder (e.g. "grasshopper://types/&lt;full-name&gt;").
    ///
    /// Templates allow a family of resources to be addressed by a pattern.
    /// Use the Matches method to check whether an incoming URI belongs to
    /// this template, then Read to retrieve the content.
    ///
    /// See: https://modelcontextprotocol.io/specification/2025-03-26/server/resources (resource templates section)
    /// </summary>
    internal interface IMcpResourceTemplate
    {
        /// <summary>
        /// URI template string with a placeholder (e.g. "grasshopper://types/&lt;full-name&gt;").
        /// </summary>
        string UriTemplate { get; }

        /// <summary>Human-readable name shown in resources/templates/list.</summary>
        string Name { get; }

        /// <summary>Description of what this template provides.</summary>
        string Description { get; }

        /// <summary>MIME type of the content (e.g. "application/json", "text/plain").</summary>
        string MimeType { get; }

        /// <summary>
        /// Returns true if the given URI matches this template pattern.
        /// </summary>
        bool Matches(string uri);

        /// <summary>
        /// Read the content for the given URI.
        /// Called when an MCP client sends resources/read with a matching URI.
        /// </summary>
        McpResourceContent Read(string uri);
    }
}
