/*
 * Holds search arguments for a component type lookup: query text, an optional category and an
 * optional cap on results.
 */
namespace Bedrock.McpServer
{
    internal class FindComponentTypeInput
    {
        public string Query { get; set; }
        public string Category { get; set; }
        public int? MaxResults { get; set; }
    }
}
