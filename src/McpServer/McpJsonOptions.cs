using System.Text.Json;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Shared JSON serializer options for the MCP server.
    /// </summary>
    internal static class McpJsonOptions
    {
        /// <summary>
        /// Null properties are omitted and names are camelCased, so IsError becomes isError.
        /// </summary>
        public static readonly JsonSerializerOptions Default = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        };
    }
}
