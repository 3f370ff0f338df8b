using System.Collections.Generic;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Input settings for validate_graph deserialization.
    /// </summary>
    internal class ValidateGraphInput
    {
        /// <summary>
        /// Names of the checks to run. This is null when no arguments are given.
        /// </summary>
        public List<string> Checks { get; set; }
    }
}
