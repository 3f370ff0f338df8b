using System.Collections.Generic;

namespace Bedrock.McpServer
{
    internal class EditGroupsInput
    {
        public List<GroupOperation> Operations { get; set; }
    }

    /// <summary>
    /// One group operation. Which fields are read depends on Action, so unused ones may stay null.
    /// </summary>
    internal class GroupOperation
    {
        public string Action { get; set; }              // "create", "delete", "add_to", "remove_from"
        public string ComponentId { get; set; }          // For create (optional), delete, add_to, remove_from
        public List<string> ComponentIds { get; set; }   // For create, add_to, remove_from
        public string Nickname { get; set; }             // For create
        public string Description { get; set; }          // For create
        public string Colour { get; set; }               // For create ("#RRGGBB" or "#RRGGBBAA")
    }
}
