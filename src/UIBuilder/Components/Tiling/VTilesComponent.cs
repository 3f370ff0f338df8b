/*
 * Divides a boundary rectangle into vertical strips stacked bottom to top, sized by a list of
 * relative heights. It hands the boundary, the list and a padding value to Tiler.VTiles, keeping
 * the same input order and checks as the horizontal strip component.
 */
using System;
using System.Collections.Generic;
using Bedrock.UIBuilder.Rendering;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Bedrock.UIBuilder.Components.Tiling;

public class VTilesComponent : GH_Component
{
    public VTilesComponent() 
        : base("VTiles", "V Tiles", "Vertical strip subdivision, bottom-to-top", "Grove", "Tiling")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddRectangleParameter("Boundary", "B", "Outer boundary rectangle", GH_ParamAccess.item);
        pManager.AddNumberParameter("RelativeHeights", "H", "Relative heights for each tile", GH_ParamAccess.list);
        pManager.AddNumberParameter("Padding", "P", "Padding between tiles", GH_ParamAccess.item, 4.0);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddRectangleParameter("Tiles", "T", "Resulting tile rectangles", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        Rectangle3d boundary = Rectangle3d.Unset;
        List<double> relativeHeights = new List<double>();
        double padding = 4.0;

        // Only the boundary must be present; the heights list is forwarded with whatever
        // GetDataList collected.
        if (!DA.GetData(0, ref boundary)) return;
        DA.GetDataList(1, relativeHeights);
        DA.GetData(2, ref padding);

        // The returned rectangles keep whatever order Tiler.VTiles produces.
        var tiles = Tiler.VTiles(boundary, relativeHeights, padding);
        DA.SetDataList(0, tiles);
    }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override Guid ComponentGuid => new Guid("A1B2C3D4-1004-4000-8000-000000000003");

    protected override System.Drawing.Bitmap Icon => null;
}
