/*
 * Outputs a rectangle computed by ViewportMath.GetViewportBounds from the active viewport of the
 * active Rhino document. The component has no inputs, so it recomputes only when Grasshopper
 * solves it again; nothing here tracks later changes to the view.
 */
using System;
using Bedrock.UIBuilder.Utils;
using Grasshopper.Kernel;
using Rhino;

namespace Bedrock.UIBuilder.Components.Tiling;

public class BoundsComponent : GH_Component
{
    public BoundsComponent() 
        : base("Bounds", "Bounds", "Viewport-proportional bounding rectangle", "Grove", "Tiling")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // No inputs - uses active viewport
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddRectangleParameter("Bounds", "B", "Viewport bounding rectangle", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        var doc = RhinoDoc.ActiveDoc;
        // Without an open document or an active view, the solve ends with no output and no
        // message.
        if (doc == null) return;
        
        var activeView = doc.Views.ActiveView;
        if (activeView == null) return;

        DA.SetData(0, ViewportMath.GetViewportBounds(activeView.ActiveViewport));
    }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override Guid ComponentGuid => new Guid("A1B2C3D4-1004-4000-8000-000000000001");

    protected override System.Drawing.Bitmap Icon => null;
}
