/*
 * Carries the arguments for editing a cluster and reuses the boundary, node and connection models
 * from ClusterInputModels.
 */
using System.Collections.Generic;

namespace Bedrock.McpServer
{
    // ── Input model ────────────────────────────────────────────────────────

    /// <summary>
    /// Deserialized input for edit_cluster.
    /// </summary>
    internal class EditClusterInput
    {
        public string ComponentId { get; set; }
        public string Nickname { get; set; }
        public string Description { get; set; }
        public float? X { get; set; }
        public float? Y { get; set; }
        public List<ClusterBoundaryParam> Inputs { get; set; }
        public List<ClusterBoundaryParam> Outputs { get; set; }
        /// <summary>
        /// Each node here carries a temporary id, and the Connections entries refer to nodes by
        /// those ids through FromId and ToId.
        /// </summary>
        public List<ClusterNode> Components { get; set; }
        public List<ClusterConnection> Connections { get; set; }
    }
}
