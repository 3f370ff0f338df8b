/*
 * Subdivides a boundary rectangle into a grid whose columns and rows each have their own relative
 * size. It passes two lists and a padding value to Tiler.IrregularGrid and outputs the returned
 * rectangles as a list. Column widths and row heights are gathered independently, so the two lists
 * may differ in length.
 */
using System;
using System.Collections.Generic;
using Bedrock.UIBuilder.Rendering;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Bedrock.UIBuilder.Components.Tiling;

public class IrregularTilesComponent : GH_Component
{
    public IrregularTilesComponent() 
        : base("IrregularTiles", "Irreg Tiles", "Variable column/row subdivision", "Grove", "Tiling")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddRectangleParameter("Boundary", "B", "Outer boundary rectangle", GH_ParamAccess.item);
        pManager.AddNumberParameter("ColWidths", "CW", "Relative column widths", GH_ParamAccess.list);
        pManager.AddNumberParameter("RowHeights", "RH", "Relative row heights", GH_ParamAccess.list);
        pManager.AddNumberParameter("Padding", "P", "Padding between tiles", GH_ParamAccess.item, 4.0);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddRectangleParameter("Tiles", "T", "Resulting tile rectangles", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        Rectangle3d boundary = Rectangle3d.Unset;
        List<double> colWidths = new List<double>();
        List<double> rowHeights = new List<double>();
        double padding = 4.0;

        // The boundary is the only input checked; without it the solve stops with no output.
        if (!DA.GetData(0, ref boundary)) return;
        DA.GetDataList(1, colWidths);
        DA.GetDataList(2, rowHeights);
        DA.GetData(3, ref padding);

        // Neither list is validated here, so empty lists and zero or negative entries are left for
        // Tiler.IrregularGrid to handle.
        var tiles = Tiler.IrregularGrid(boundary, colWidths, rowHeights, padding);
        DA.SetDataList(0, tiles);
    }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override Guid ComponentGuid => new Guid("A1B2C3D4-1004-4000-8000-000000000005");

    protected override System.Drawing.Bitmap Icon => null;
}
