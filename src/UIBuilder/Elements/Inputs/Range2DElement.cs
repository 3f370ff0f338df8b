using Rhino.Geometry;

namespace Bedrock.UIBuilder.Elements.Inputs;

/// <summary>
/// 2D range control: a rectangular area with a draggable handle.
/// Output: a <c>Point2d</c> and two intervals.
/// </summary>
public class Range2DElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Interactive. Value starts at (0.5, 0.5), the centre of the default 0–1 ranges; changing the
    /// ranges does not move it here.
    /// </summary>
    public override bool IsInteractive => true;

    /// <summary>Overall X range of the control.</summary>
    public Interval XRange { get; set; } = new Interval(0.0, 1.0);

    /// <summary>Overall Y range of the control.</summary>
    public Interval YRange { get; set; } = new Interval(0.0, 1.0);

    /// <summary>Current handle position. Mutated live by the renderer.</summary>
    public Point2d Value { get; set; } = new Point2d(0.5, 0.5);
}
