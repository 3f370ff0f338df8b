using System.Collections.Generic;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Base interface for MCP prompts. Prompts are predefined instructions
    /// that an LLM client can discover and invoke via prompts/list and prompts/get.
    ///
    /// See: https://modelcontextprotocol.io/specification/2025-03-26/server/prompts
    /// </summary>
    internal interface IMcpPrompt
    {
        /// <summary>Unique identifier for this prompt, used in prompts/get.</summary>
        string Name { get; }

        /// <summary>Human-readable description shown in prompts/list.</summary>
        string Description { get; }

        /// <summary>
        /// Arguments this prompt accepts. Each argument can be required or optional.
        /// Return an empty list for prompts that take no arguments.
        /// </summary>
        List<McpPromptArgument> Arguments { get; }

        /// <summary>
        /// Generate the prompt messages given the provided arguments.
        /// This is called when an MCP client sends prompts/get.
        /// </summary>
        /// <param name="arguments">Argument values provided by the client. May be empty if no arguments were given.</param>
        McpPromptGetResult GetPrompt(Dictionary<string, string> arguments);
    }
}
