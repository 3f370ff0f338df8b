/*
 * A Rhino display conduit that draws a list of UI elements as an overlay in the viewport
 * foreground. It can be limited to viewports whose names match a wildcard filter. The bounding-box
 * override adds Boundary so the drawing is not clipped. On each frame it works out a drawing plane
 * and a units-per-pixel scale once, then hands every element to HudRenderer with the current
 * theme.
 */
using Rhino.Display;
using System.Text.RegularExpressions;
using Rhino.Geometry;
using Bedrock.UIBuilder.Elements;
using Bedrock.UIBuilder.Styles;

namespace Bedrock.UIBuilder.Rendering;

public class GroveDisplayConduit : DisplayConduit
{
    public List<IElement> Elements { get; set; } = new();
    public Rectangle3d Boundary { get; set; }
    public string ViewportFilter { get; set; }
    public GroveTheme Theme { get; set; } = GroveTheme.Default;

    protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
    {
        base.CalculateBoundingBox(e);


        // The rectangle's own box holds all four corners, in any plane, so it covers the whole
        // boundary and keeps the overlay from being clipped.
        e.IncludeBoundingBox(Boundary.BoundingBox);
    }

    protected override void DrawForeground(DrawEventArgs e)
    {
        base.DrawForeground(e);


        if (Elements == null || Elements.Count == 0)
            return;


        // A null or empty filter means every viewport draws. Otherwise a viewport with no name is
        // skipped.
        if (!string.IsNullOrEmpty(ViewportFilter))
        {
            string name = e.Viewport.Name;
            if (name == null)
                return;
            if (!MatchesWildcard(name, ViewportFilter))
                return;
        }

        Plane drawPlane = Utils.ViewportMath.GetDrawingPlane(e.Viewport);
        double unitPerPx = Utils.ViewportMath.GetUnitsPerPixel(e.Viewport, drawPlane);

        // Elements are drawn in list order, so later ones are painted over earlier ones.
        foreach (IElement element in Elements)
        {
            HudRenderer.Draw(element, e.Display, drawPlane, unitPerPx, Theme);
        }
    }

    /// <summary>
    /// Regex.Escape turns * into \* and ? into \?, and those are swapped for .* and . respectively.
    /// The pattern is anchored at both ends and ignores case, so "Top*" matches "top" and "TopLeft"
    /// but not "MyTop".
    /// </summary>
    private static bool MatchesWildcard(string input, string pattern)
    {
        if (pattern == "*") return true;
        string regexPattern = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        return Regex.IsMatch(input, regexPattern, RegexOptions.IgnoreCase);
    }
}
