using System.Collections.Generic;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Deserialized input for layout_graph.
    /// </summary>
    internal class LayoutGraphInput
    {
        /// <summary>
        /// Ids of the components the layout applies to.
        /// </summary>
        public List<string> ComponentIds { get; set; }
    }
}
