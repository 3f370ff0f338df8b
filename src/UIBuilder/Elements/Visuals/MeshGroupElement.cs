using Rhino.Geometry;

namespace Bedrock.UIBuilder.Elements.Visuals;

/// <summary>
/// Displays multiple meshes. Bedrock colours them from a palette by index.
/// </summary>
public class MeshGroupElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Display-only. Meshes carry no colour here; the palette assigns colours by list index.
    /// </summary>
    public override bool IsInteractive => false;

    /// <summary>List of meshes to display.</summary>
    public List<Mesh> Meshes { get; set; } = [];
}
