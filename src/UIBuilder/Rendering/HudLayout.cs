using Rhino.Geometry;
using Bedrock.UIBuilder.Elements;
using Bedrock.UIBuilder.Elements.Containers;
using Bedrock.UIBuilder.Styles;

namespace Bedrock.UIBuilder.Rendering;

/// <summary>
/// Gives elements their Bounds for the HUD: the elements are stacked top to bottom in the
/// boundary, as the panel stacks them, and containers share their bounds among their children.
/// </summary>
public static class HudLayout
{
    public static void Arrange(IList<IElement> elements, Rectangle3d boundary, GroveTheme theme)
    {
        var tiles = Tiler.VTiles(boundary, elements.Select(_ => 1.0).ToList(), theme.Layout.Spacing);
        // VTiles stacks upward, so the first element takes the top tile.
        for (int i = 0; i < elements.Count; i++)
            Place(elements[i], tiles[tiles.Count - 1 - i]);
    }

    private static void Place(IElement el, Rectangle3d bounds)
    {
        if (el == null) return;
        el.Bounds = bounds;
        switch (el)
        {
            case StackElement stack:
                var weights = stack.Children.Select((c, i) => i < stack.RelativeSizes.Count ? stack.RelativeSizes[i] : 1.0).ToList();
                if (stack.Orientation == StackOrientation.Horizontal)
                    PlaceAll(stack.Children, Tiler.HTiles(bounds, weights, stack.Spacing));
                else
                    PlaceAll(stack.Children, Enumerable.Reverse(Tiler.VTiles(bounds, weights, stack.Spacing)).ToList());
                break;
            case GridElement grid:
                // Tiler.Grid fills from the bottom row; the grid's children fill from the top.
                var cells = Tiler.Grid(bounds, grid.Columns, grid.Rows, grid.Spacing);
                int cols = Math.Max(1, grid.Columns), rows = Math.Max(1, grid.Rows);
                for (int i = 0; i < Math.Min(grid.Children.Count, cells.Count); i++)
                    Place(grid.Children[i], cells[(rows - 1 - i / cols) * cols + i % cols]);
                break;
            case SplitElement split:
                var parts = new List<double> { split.Ratio, 1 - split.Ratio };
                PlaceAll(new List<IElement> { split.First, split.Second }, split.Orientation == SplitOrientation.Horizontal
                    ? Tiler.HTiles(bounds, parts, 0)
                    : Enumerable.Reverse(Tiler.VTiles(bounds, parts, 0)).ToList());
                break;
            case TabElement tabs:
                foreach (var child in tabs.Children) Place(child, bounds);
                break;
            case ScrollElement scroll:
                Place(scroll.Child, bounds);
                break;
            case GroupElement group:
                Place(group.Child, bounds);
                break;
        }
    }

    private static void PlaceAll(List<IElement> children, List<Rectangle3d> tiles)
    {
        for (int i = 0; i < Math.Min(children.Count, tiles.Count); i++)
            Place(children[i], tiles[i]);
    }
}
