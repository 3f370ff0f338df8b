/*
 * Owns a single McpHttpServer held in a static field. Start builds fresh tool, prompt and resource
 * registries, fills them with the tools, prompts, resource and resource template the server
 * offers, and starts listening on the configured port. Stop disposes the server and clears the
 * field so that Start can run again.
 */
using Bedrock.McpServer.Prompts;
using Bedrock.McpServer.Tools;
using Bedrock.McpServer.Resources;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Singleton manager for the MCP HTTP server lifecycle.
    /// </summary>
    internal static class McpServerManager
    {
        /// <summary>
        /// This is null when no server exists or when starting failed; Start and Stop both key off
        /// it.
        /// </summary>
        private static McpHttpServer _server;

        public static bool IsRunning => _server?.IsRunning == true;
        /// <summary>
        /// Reads the current setting, which can differ from the port a running server bound if the
        /// setting has changed since Start.
        /// </summary>
        public static int Port => McpServerConfig.Port;

        /// <summary>
        /// Start the server if enabled in settings.
        /// </summary>
        public static void Start()
        {
            // Repeat calls are ignored while a server exists, even if the settings have changed,
            // so Stop must run first for a new port to take effect.
            if (_server != null)
                return;

            // When the server is disabled in settings, nothing is built and IsRunning stays false.
            if (!McpServerConfig.Enabled)
                return;

            var tools = new McpToolRegistry();
            tools.Register(new GetDocumentInfoTool());
            tools.Register(new GetCanvasStateTool());
            tools.Register(new GetSelectedComponentsTool());
            tools.Register(new ValidateGraphTool());
            tools.Register(new GetRuntimeValuesTool());
            tools.Register(new FindComponentTypeTool());
            tools.Register(new EditGraphTool());
            tools.Register(new ConnectParametersTool());
            tools.Register(new DisconnectParametersTool());
            tools.Register(new SetValuesTool());
            tools.Register(new GetComponentValueTool());
            tools.Register(new CreateScriptTool());
            tools.Register(new EditGroupsTool());
            tools.Register(new EditClusterTool());
            tools.Register(new DeleteComponentsTool());
            tools.Register(new UndoRedoTool());
            tools.Register(new LayoutGraphTool());

            var prompts = new McpPromptRegistry();
            prompts.Register(new GrasshopperBasicsPrompt());
            prompts.Register(new BuildDefinitionPrompt());
            prompts.Register(new CommonPatternsPrompt());

            var resources = new McpResourceRegistry();
            resources.Register(new ComponentCatalogResource());
            resources.RegisterTemplate(new ComponentCatalogCategoryTemplate());

            // The server is assigned before Start so the catch can dispose a half-started server.
            // A failure such as the port already being in use is logged and leaves _server null,
            // so a later Start can try again.
            _server = new McpHttpServer(tools, prompts, resources, McpServerConfig.Port);
            try
            {
                _server.Start();
            }
            catch (System.Exception ex)
            {
                BedrockLog.Error("MCP server failed to start", ex);
                _server.Dispose();
                _server = null;
            }
        }

        /// <summary>
        /// Does nothing when no server exists; otherwise Dispose stops the listener and disposes
        /// all SSE sessions.
        /// </summary>
        public static void Stop()
        {
            _server?.Dispose();
            _server = null;
        }
    }
}
