/*
 * Keeps prompts by name and serves them to the JSON-RPC layer. ListPrompts copies each prompt's
 * name, description and arguments into a list result. GetPrompt passes the arguments to the named
 * prompt, or returns null when the name is unknown.
 */
using System.Collections.Generic;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Registry of available MCP prompts.
    /// </summary>
    internal class McpPromptRegistry
    {
        private readonly Dictionary<string, IMcpPrompt> _prompts = new Dictionary<string, IMcpPrompt>();

        /// <summary>
        /// Registering a second prompt with the same name replaces the first one.
        /// </summary>
        public void Register(IMcpPrompt prompt) => _prompts[prompt.Name] = prompt;

        public McpPromptListResult ListPrompts()
        {
            var result = new McpPromptListResult();
            foreach (var prompt in _prompts.Values)
            {
                result.Prompts.Add(new McpPromptDefinition
                {
                    Name = prompt.Name,
                    Description = prompt.Description,
                    Arguments = prompt.Arguments,
                });
            }
            return result;
        }

        public McpPromptGetResult GetPrompt(string name, Dictionary<string, string> arguments)
        {
            if (!_prompts.TryGetValue(name, out var prompt))
                return null;
            return prompt.GetPrompt(arguments);
        }
    }
}
