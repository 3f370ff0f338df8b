/*
 * Bundles outer padding, spacing between elements and a background colour into one LayoutSettings
 * object on a generic output. Each local starts at its registered default, so absent inputs fall
 * back to those values.
 */
using System;
using System.Drawing;
using Bedrock.UIBuilder.Styles;
using LayoutSettings = Bedrock.UIBuilder.Styles.LayoutSettings;
using Grasshopper.Kernel;

namespace Bedrock.UIBuilder.Components.Style;

public class LayoutStyleComponent : GH_Component
{
    public LayoutStyleComponent() 
        : base("LayoutStyle", "Layout Style", "Layout spacing and background settings", "Grove", "Style")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddNumberParameter("Padding", "P", "Padding in pixels", GH_ParamAccess.item, 8.0);
        pManager.AddNumberParameter("Spacing", "S", "Spacing between elements", GH_ParamAccess.item, 6.0);
        pManager.AddColourParameter("Background", "BG", "Background color", GH_ParamAccess.item, Color.White);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("LayoutSettings", "LS", "Layout settings", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        double padding = 8.0;
        double spacing = 6.0;
        Color background = Color.White;

        DA.GetData(0, ref padding);
        DA.GetData(1, ref spacing);
        DA.GetData(2, ref background);

        // Padding and spacing are stored in pixels as entered, with no clamping of negative
        // values.
        var settings = new LayoutSettings
        {
            Padding = padding,
            Spacing = spacing,
            Background = background
        };

        DA.SetData(0, settings);
    }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override Guid ComponentGuid => new Guid("A1B2C3D4-1005-4000-8000-000000000006");

    protected override System.Drawing.Bitmap Icon => null;
}
