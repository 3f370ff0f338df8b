/*
 * Non-interactive divider with an orientation and a line thickness that defaults to 1.0.
 */
using Rhino.Geometry;

namespace Bedrock.UIBuilder.Elements.Visuals;

public class DividerElement : ElementBase
{
    public DividerOrientation Orientation { get; set; }
    public double Thickness { get; set; } = 1.0;
    public override bool IsInteractive => false;
}
