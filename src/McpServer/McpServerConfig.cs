using Grasshopper;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Configuration for the MCP HTTP server plugin.
    /// </summary>
    public static class McpServerConfig
    {
        /// <summary>
        /// Keys look like Bedrock.McpServer.Port in the Grasshopper settings store.
        /// </summary>
        private const string Prefix = "Bedrock.McpServer.";

        /// <summary>
        /// Whether the MCP server is enabled. Defaults to true.
        /// </summary>
        public static bool Enabled
        {
            // Read only when the server starts, so turning this off does not stop a running
            // server.
            get => Instances.Settings.GetValue(Prefix + nameof(Enabled), true);
            set => Instances.Settings.SetValue(Prefix + nameof(Enabled), value);
        }

        /// <summary>
        /// TCP port for the MCP HTTP server. Defaults to 9876.
        /// </summary>
        public static int Port
        {
            // A changed port applies only the next time the server starts.
            get => Instances.Settings.GetValue(Prefix + nameof(Port), 9876);
            set => Instances.Settings.SetValue(Prefix + nameof(Port), value);
        }
    }
}
