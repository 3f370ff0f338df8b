/*
 * Splits a rectangle into padded sub-rectangles for layout. Tiles can be a row of weighted widths,
 * a column of weighted heights, an even grid, or a grid with weighted columns and rows. Each
 * method takes the outer padding and the gaps between tiles off first, then shares what is left in
 * proportion to the weights. Tiles start at the boundary's first corner and grow in +X and +Y, on
 * a world-XY plane at z = 0. Grid results run row by row from the bottom row upward.
 */
using Rhino.Geometry;

namespace Bedrock.UIBuilder.Rendering;

public static class Tiler
{
    public static List<Rectangle3d> HTiles(Rectangle3d boundary, List<double> relativeWidths, double padding)
    {
        // With no weights the boundary itself is returned, without any padding applied.
        if (relativeWidths == null || relativeWidths.Count == 0)
            return new List<Rectangle3d> { boundary };

        double total = relativeWidths.Sum();
        // A total of zero or less is replaced by 1, so each weight is then used directly as a
        // fraction of the available space.
        if (total <= 0) total = 1.0;

        var tiles = new List<Rectangle3d>();
        double x = boundary.Corner(0).X + padding;
        double y = boundary.Corner(0).Y + padding;

        // Padding is taken twice for the outer edges and once for each gap. For width 100, padding
        // 5 and weights [1, 3], that leaves 85, giving tiles of 21.25 and 63.75, the second
        // starting 31.25 right of the first.
        double availableWidth = boundary.Width - (padding * 2) - (padding * (relativeWidths.Count - 1));
        double h = boundary.Height - (padding * 2);
        // Tiles are built on a world-XY plane whose origin is moved for each tile, so they lie
        // flat at z = 0 whatever the boundary's own plane is.
        var plane = new Plane(new Point3d(0, 0, 0), Vector3d.ZAxis);

        foreach (double weight in relativeWidths)
        {
            double w = availableWidth * (weight / total);
            plane.Origin = new Point3d(x, y, 0);
            tiles.Add(new Rectangle3d(plane, w, h));
            x += w + padding;
        }

        return tiles;
    }

    /// <summary>
    /// Same method as HTiles with the axes swapped: tiles stack upward from the boundary's first
    /// corner, each one taking the full padded width.
    /// </summary>
    public static List<Rectangle3d> VTiles(Rectangle3d boundary, List<double> relativeHeights, double padding)
    {
        if (relativeHeights == null || relativeHeights.Count == 0)
            return new List<Rectangle3d> { boundary };

        double total = relativeHeights.Sum();
        if (total <= 0) total = 1.0;

        var tiles = new List<Rectangle3d>();
        double x = boundary.Corner(0).X + padding;
        double y = boundary.Corner(0).Y + padding;

        double w = boundary.Width - (padding * 2);
        double availableHeight = boundary.Height - (padding * 2) - (padding * (relativeHeights.Count - 1));
        var plane = new Plane(new Point3d(0, 0, 0), Vector3d.ZAxis);

        foreach (double weight in relativeHeights)
        {
            double h = availableHeight * (weight / total);
            plane.Origin = new Point3d(x, y, 0);
            tiles.Add(new Rectangle3d(plane, w, h));
            y += h + padding;
        }

        return tiles;
    }

    public static List<Rectangle3d> Grid(Rectangle3d boundary, int columns, int rows, double padding)
    {
        // Counts below 1 are raised to 1, so the divisions below never divide by zero. Each tile
        // is (space − 2·padding − gaps) / count wide; with width 100, padding 5 and 3 columns that
        // is 80/3, about 26.67.
        columns = Math.Max(1, columns);
        rows = Math.Max(1, rows);

        double startX = boundary.Corner(0).X + padding;
        double startY = boundary.Corner(0).Y + padding;
        double tileW = (boundary.Width - (padding * 2) - (padding * (columns - 1))) / columns;
        double tileH = (boundary.Height - (padding * 2) - (padding * (rows - 1))) / rows;

        var tiles = new List<Rectangle3d>();
        var plane = new Plane(new Point3d(0, 0, 0), Vector3d.ZAxis);

        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < columns; c++)
            {
                plane.Origin = new Point3d(startX + c * (tileW + padding), startY + r * (tileH + padding), 0);
                tiles.Add(new Rectangle3d(plane, tileW, tileH));
            }
        }

        return tiles;
    }

    /// <summary>
    /// Combines the weighted widths of HTiles with the weighted heights of VTiles. The result has
    /// rowHeights.Count × colWidths.Count tiles, listed row by row from the bottom.
    /// </summary>
    public static List<Rectangle3d> IrregularGrid(
        Rectangle3d boundary,
        List<double> colWidths,
        List<double> rowHeights,
        double padding)
    {
        // A missing or empty weight list becomes a single weight of 1, so that axis gets one
        // full-size band.
        if (colWidths == null || colWidths.Count == 0) colWidths = new List<double> { 1.0 };
        if (rowHeights == null || rowHeights.Count == 0) rowHeights = new List<double> { 1.0 };

        double cwTotal = colWidths.Sum();
        double rhTotal = rowHeights.Sum();
        if (cwTotal <= 0) cwTotal = 1.0;
        if (rhTotal <= 0) rhTotal = 1.0;

        double startX = boundary.Corner(0).X + padding;
        double startY = boundary.Corner(0).Y + padding;
        double availableW = boundary.Width - (padding * 2) - (padding * (colWidths.Count - 1));
        double availableH = boundary.Height - (padding * 2) - (padding * (rowHeights.Count - 1));

        var tiles = new List<Rectangle3d>();
        var plane = new Plane(new Point3d(0, 0, 0), Vector3d.ZAxis);

        double currY = startY;
        foreach (double rh in rowHeights)
        {
            double tileH = availableH * (rh / rhTotal);
            // currX goes back to the left padding at the start of each row, so the columns line up
            // from row to row.
            double currX = startX;

            foreach (double cw in colWidths)
            {
                double tileW = availableW * (cw / cwTotal);
                plane.Origin = new Point3d(currX, currY, 0);
                tiles.Add(new Rectangle3d(plane, tileW, tileH));
                currX += tileW + padding;
            }
            currY += tileH + padding;
        }

        return tiles;
    }
}
