using System.Text.Json;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Base class for MCP tools that provides automatic input deserialization.
    /// Subclasses define their input schema and implement the typed Execute method.
    /// </summary>
    internal abstract class McpToolBase<TInput> : IMcpTool where TInput : class, new()
    {
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract McpInputSchema InputSchema { get; }

        /// <summary>
        /// Execute the tool with strongly-typed input.
        /// This method is called on the UI thread by the infrastructure.
        /// </summary>
        protected abstract McpToolCallResult Execute(TInput input);

        /// <summary>
        /// Missing arguments give a default TInput, so the typed Execute always gets non-null
        /// input. Malformed JSON becomes an error result instead of an exception.
        /// </summary>
        public McpToolCallResult Execute(JsonElement? arguments)
        {
            TInput input;
            if (arguments == null)
            {
                input = new TInput();
            }
            else
            {
                try
                {
                    input = JsonSerializer.Deserialize<TInput>(arguments.Value, McpJsonOptions.Default);
                    // A JSON null argument deserializes to null and is treated like no arguments.
                    if (input == null)
                        input = new TInput();
                }
                catch (JsonException ex)
                {
                    // Only JsonException is caught here. Other exceptions reach the server, which
                    // reports them as a tool error.
                    return McpToolHelper.Error("Invalid arguments for '" + Name + "': " + ex.Message);
                }
            }

            return Execute(input);
        }
    }
}
