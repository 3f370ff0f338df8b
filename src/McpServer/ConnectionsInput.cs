using System.Collections.Generic;
using System.Text.Json;

namespace Bedrock.McpServer
{
    internal class ConnectionsInput
    {
        public List<ConnectionItem> Connections { get; set; }
    }

    /// <summary>
    /// One wire from a source param to a target param. Both params stay raw JSON so either a name
    /// or an index is accepted.
    /// </summary>
    internal class ConnectionItem
    {
        public string FromComponentId { get; set; }
        public JsonElement FromParam { get; set; }   // string (by name) or number (by index)
        public string ToComponentId { get; set; }
        public JsonElement ToParam { get; set; }      // string (by name) or number (by index)
    }
}
