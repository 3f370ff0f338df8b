/*
 * Collects typography inputs (face, size, weight, slant, alignment, colour and adaptive sizing)
 * into one FontSettings object on a single generic output. SolveInstance reads seven inputs by
 * registration index, so the index passed to each GetData must follow the order in
 * RegisterInputParams, not the order in which the locals are declared. For example, AdaptiveSize
 * is index 6 even though its local is declared before align.
 */
using System;
using System.Drawing;
using Bedrock.UIBuilder.Styles;
using Grasshopper.Kernel;

namespace Bedrock.UIBuilder.Components.Style;

public class FontComponent : GH_Component
{
    public FontComponent() 
        : base("Font", "Font", "Typography settings", "Grove", "Style")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddTextParameter("Face", "F", "Font face name", GH_ParamAccess.item, "Arial");
        pManager.AddNumberParameter("Size", "S", "Font size in points", GH_ParamAccess.item, 12.0);
        pManager.AddBooleanParameter("Bold", "B", "Bold weight", GH_ParamAccess.item, false);
        pManager.AddBooleanParameter("Italic", "I", "Italic style", GH_ParamAccess.item, false);
        pManager.AddIntegerParameter("Align", "A", "0 = Left, 1 = Center, 2 = Right", GH_ParamAccess.item, 0);
        pManager.AddColourParameter("Color", "C", "Text color", GH_ParamAccess.item, Color.Black);
        pManager.AddBooleanParameter("AdaptiveSize", "AS", "Scale font size with container", GH_ParamAccess.item, false);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("FontSettings", "F", "Font settings", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // Locals start at the registered defaults, so a failed GetData leaves the same value the
        // input would have supplied.
        string face = "Arial";
        double size = 12.0;
        bool bold = false;
        bool italic = false;
        bool adaptiveSize = false;
        int align = 0;
        Color color = Color.Black;

        DA.GetData(0, ref face);
        DA.GetData(1, ref size);
        DA.GetData(2, ref bold);
        DA.GetData(3, ref italic);
        DA.GetData(4, ref align);
        DA.GetData(5, ref color);
        DA.GetData(6, ref adaptiveSize);

        // Align is cast straight from the integer with no range check, so it relies on TextAlign's
        // underlying values matching the 0 = Left, 1 = Center, 2 = Right description on input 4.
        var settings = new FontSettings
        {
            Face = face,
            Size = size,
            Bold = bold,
            Italic = italic,
            Align = (TextAlign)align,
            Color = color,
            AdaptiveSize = adaptiveSize
        };

        DA.SetData(0, settings);
    }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override Guid ComponentGuid => new Guid("A1B2C3D4-1005-4000-8000-000000000001");

    protected override System.Drawing.Bitmap Icon => null;
}
