/*
 * Gathers the look of interactive controls (three colours plus corner radius, control height and
 * spacing in pixels) into one InputSettings object on a generic output. Each of the six inputs has
 * a registered default. SolveInstance starts each local at that same value before reading it by
 * index, so a missing or unreadable input still yields a complete settings object.
 */
using System;
using System.Drawing;
using Bedrock.UIBuilder.Styles;
using Grasshopper.Kernel;

namespace Bedrock.UIBuilder.Components.Style;

public class InputStyleComponent : GH_Component
{
    public InputStyleComponent() 
        : base("InputStyle", "Input Style", "Control appearance settings", "Grove", "Style")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddColourParameter("AccentColor", "AC", "Accent/highlight color", GH_ParamAccess.item, Color.FromArgb(0, 120, 212));
        pManager.AddColourParameter("Background", "BG", "Control background color", GH_ParamAccess.item, Color.White);
        pManager.AddColourParameter("Border", "BD", "Border color", GH_ParamAccess.item, Color.LightGray);
        pManager.AddNumberParameter("CornerRadius", "CR", "Corner radius in pixels", GH_ParamAccess.item, 4.0);
        pManager.AddNumberParameter("ControlHeight", "CH", "Control height in pixels", GH_ParamAccess.item, 28.0);
        pManager.AddNumberParameter("ControlSpacing", "CS", "Spacing between controls", GH_ParamAccess.item, 6.0);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("InputSettings", "IS", "Input settings", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // Keep these six initial values identical to the defaults in RegisterInputParams. If one
        // is changed only there, a GetData that returns false would fall back to a different value
        // than the one shown on the input.
        Color accentColor = Color.FromArgb(0, 120, 212);
        Color background = Color.White;
        Color border = Color.LightGray;
        double cornerRadius = 4.0;
        double controlHeight = 28.0;
        double controlSpacing = 6.0;

        DA.GetData(0, ref accentColor);
        DA.GetData(1, ref background);
        DA.GetData(2, ref border);
        DA.GetData(3, ref cornerRadius);
        DA.GetData(4, ref controlHeight);
        DA.GetData(5, ref controlSpacing);

        // Numbers are passed through unchecked, so a zero or negative radius, height or spacing
        // reaches InputSettings as given.
        var settings = new InputSettings
        {
            AccentColor = accentColor,
            Background = background,
            Border = border,
            CornerRadius = cornerRadius,
            ControlHeight = controlHeight,
            ControlSpacing = controlSpacing
        };

        DA.SetData(0, settings);
    }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override Guid ComponentGuid => new Guid("A1B2C3D4-1005-4000-8000-000000000005");

    protected override System.Drawing.Bitmap Icon => null;
}
