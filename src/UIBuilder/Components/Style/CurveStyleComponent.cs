/*
 * Packs a stroke thickness and colour into a CurveSettings object and emits it on a single generic
 * output, so line and axis styling can be wired into other components as one value. Inputs are
 * read by index in registration order, and each one falls back to the same default it was
 * registered with.
 */
using System;
using System.Drawing;
using Bedrock.UIBuilder.Styles;
using Grasshopper.Kernel;

namespace Bedrock.UIBuilder.Components.Style;

public class CurveStyleComponent : GH_Component
{
    public CurveStyleComponent() 
        : base("CurveStyle", "Curve Style", "Line/axis stroke settings", "Grove", "Style")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddIntegerParameter("Thickness", "T", "Line thickness", GH_ParamAccess.item, 1);
        pManager.AddColourParameter("Color", "C", "Line color", GH_ParamAccess.item, Color.DarkGray);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("CurveSettings", "CS", "Curve settings", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // These initial values match the registered defaults and stay in place whenever GetData
        // returns false.
        int thickness = 1;
        Color color = Color.DarkGray;

        DA.GetData(0, ref thickness);
        DA.GetData(1, ref color);

        var settings = new CurveSettings
        {
            Thickness = thickness,
            Color = color
        };

        DA.SetData(0, settings);
    }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override Guid ComponentGuid => new Guid("A1B2C3D4-1005-4000-8000-000000000003");

    protected override System.Drawing.Bitmap Icon => null;
}
