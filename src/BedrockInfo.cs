using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Bedrock
{
    /// <summary>
    /// The plug-in's library entry, shown by the host (and by Component Search and Change Type) as
    /// the library name.
    /// </summary>
    public class BedrockInfo : GH_AssemblyInfo
    {
        public override string Name => "Bedrock";

        public override Bitmap? Icon => null;

        public override string Description =>
            "Canvas commands, canvas features, an MCP server for AI clients, the Grove UI builder and assertion components.";

        public override Guid Id => new Guid("B5D10000-A1B2-4C3D-8E4F-500000000000");

        public override string AuthorName => "Bedrock";

        public override string AuthorContact => "";
    }
}
