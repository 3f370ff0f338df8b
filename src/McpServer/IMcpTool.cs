using System.Text.Json;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Base interface for Bedrock MCP tools.
    /// </summary>
    internal interface IMcpTool
    {
        /// <summary>Unique name for this tool, used in tools/call.</summary>
        string Name { get; }

        /// <summary>Human-readable description shown in tools/list.</summary>
        string Description { get; }

        /// <summary>JSON Schema describing the tool's input parameters.</summary>
        McpInputSchema InputSchema { get; }

        /// <summary>
        /// Execute the tool with the provided arguments.
        /// </summary>
        McpToolCallResult Execute(JsonElement? arguments);
    }
}
