/*
 * Carries the list of component ids named by a delete request.
 */
using System.Collections.Generic;

namespace Bedrock.McpServer
{
    internal class DeleteComponentsInput
    {
        public List<string> ComponentIds { get; set; }
    }
}
