/*
 * Splits a boundary rectangle into a uniform grid of tiles by passing column count, row count and
 * padding to Tiler.Grid, then outputs the rectangles it returns as a list. Only the boundary is
 * required; the other three inputs fall back to 2, 2 and 4.0.
 */
using System;
using Bedrock.UIBuilder.Rendering;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Bedrock.UIBuilder.Components.Tiling;

public class GridTilesComponent : GH_Component
{
    public GridTilesComponent() 
        : base("GridTiles", "Grid Tiles", "Uniform grid subdivision", "Grove", "Tiling")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddRectangleParameter("Boundary", "B", "Outer boundary rectangle", GH_ParamAccess.item);
        pManager.AddIntegerParameter("Columns", "C", "Number of columns", GH_ParamAccess.item, 2);
        pManager.AddIntegerParameter("Rows", "R", "Number of rows", GH_ParamAccess.item, 2);
        pManager.AddNumberParameter("Padding", "P", "Padding between tiles", GH_ParamAccess.item, 4.0);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddRectangleParameter("Tiles", "T", "Resulting tile rectangles", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        Rectangle3d boundary = Rectangle3d.Unset;
        int columns = 2;
        int rows = 2;
        double padding = 4.0;

        // A missing boundary ends the solve early, since Rectangle3d.Unset would otherwise be
        // handed to Tiler.Grid.
        if (!DA.GetData(0, ref boundary)) return;
        DA.GetData(1, ref columns);
        DA.GetData(2, ref rows);
        DA.GetData(3, ref padding);

        // Counts and padding are forwarded without validation, so Tiler.Grid decides how zero or
        // negative values are handled.
        var tiles = Tiler.Grid(boundary, columns, rows, padding);
        DA.SetDataList(0, tiles);
    }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override Guid ComponentGuid => new Guid("A1B2C3D4-1004-4000-8000-000000000004");

    protected override System.Drawing.Bitmap Icon => null;
}
