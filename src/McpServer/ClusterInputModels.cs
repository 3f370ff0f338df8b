namespace Bedrock.McpServer
{
    // ── Input model classes ────────────────────────────────────────────────

    /// <summary>A boundary parameter for a cluster.</summary>
    internal class ClusterBoundaryParam
    {
        public string Name { get; set; }
    }

    /// <summary>A component node within a cluster definition.</summary>
    internal class ClusterNode
    {
        /// <summary>Temporary ID within this batch of changes (1, 2, 3, ...) for referencing in connections.</summary>
        public int Id { get; set; }
        /// <summary>
        /// Type of component to create for this node.
        /// </summary>
        public string ComponentTypeId { get; set; }
        public string Name { get; set; }
        public string Nickname { get; set; }
    }

    /// <summary>A connection between two nodes, each identified by their temporary ID and param name.</summary>
    internal class ClusterConnection
    {
        /// <summary>
        /// FromId and ToId refer to ClusterNode.Id values from the same batch, and the two params
        /// are matched by name.
        /// </summary>
        public int FromId { get; set; }
        public string FromParam { get; set; }
        public int ToId { get; set; }
        public string ToParam { get; set; }
    }
}
