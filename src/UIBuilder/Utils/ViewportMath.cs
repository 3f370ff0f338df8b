using Rhino.Display;
using Rhino.Geometry;

namespace Bedrock.UIBuilder.Utils;

/// <summary>
/// The HUD works in the viewport's screen pixels laid on world XY: one unit is one pixel, and the
/// origin is the viewport's corner.
/// </summary>
public static class ViewportMath
{
    /// <summary>A rectangle with the viewport's proportions (its size in pixels).</summary>
    public static Rectangle3d GetViewportBounds(RhinoViewport viewport)
        => new(Plane.WorldXY, viewport.Size.Width, viewport.Size.Height);

    public static Plane GetDrawingPlane(RhinoViewport viewport) => Plane.WorldXY;

    public static double GetUnitsPerPixel(RhinoViewport viewport, Plane plane) => 1.0;
}
