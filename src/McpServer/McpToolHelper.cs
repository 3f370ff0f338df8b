using System.Text.Json;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Shared helpers for MCP tool implementations.
    /// </summary>
    internal static class McpToolHelper
    {
        /// <summary>
        /// Error results still return normally, and IsError tells the client the call failed.
        /// </summary>
        public static McpToolCallResult Error(string message) => new McpToolCallResult
        {
            IsError = true,
            Content = { new McpContent { Text = message } }
        };

        public static McpToolCallResult Text(string text) => new McpToolCallResult
        {
            Content = { new McpContent { Text = text } }
        };

        /// <summary>
        /// Serialize an object to JSON and return it as a tool result.
        /// </summary>
        public static McpToolCallResult Json(object obj)
        {
            // Uses the shared options, so output is camelCased and null members are omitted.
            var json = JsonSerializer.Serialize(obj, McpJsonOptions.Default);
            return new McpToolCallResult { Content = { new McpContent { Text = json } } };
        }
    }
}
