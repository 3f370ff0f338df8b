/*
 * Carries a list of component entries, each naming a component type by id or by name, with an
 * optional nickname and an optional canvas position.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace Bedrock.McpServer
{
    internal class EditGraphInput
    {
        public List<EditGraphNode> Components { get; set; }
    }

    internal class EditGraphNode
    {
        public string ComponentTypeId { get; set; }
        public string Name { get; set; }
        public string Nickname { get; set; }
        public float? X { get; set; }
        public float? Y { get; set; }
    }
}
