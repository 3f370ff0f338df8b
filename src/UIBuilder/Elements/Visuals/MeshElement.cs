using System.Drawing;
using Rhino.Geometry;

namespace Bedrock.UIBuilder.Elements.Visuals;

/// <summary>
/// Displays a single pre-coloured mesh.
/// </summary>
public class MeshElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Display-only. A non-empty VertexColors list overrides the mesh's own colours; the default
    /// empty list leaves them in use.
    /// </summary>
    public override bool IsInteractive => false;

    /// <summary>The mesh geometry. Vertex colours are taken from the mesh itself if present.</summary>
    public Mesh Mesh { get; set; }

    /// <summary>
    /// Optional override vertex colors. If provided, these take precedence over <see cref="Mesh"/>' vertex colors.
    /// </summary>
    public List<Color> VertexColors { get; set; } = [];
}
