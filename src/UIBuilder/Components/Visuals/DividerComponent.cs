/*
 * Reads an orientation integer and a line thickness and outputs a DividerElement built from them.
 */
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Visuals;

namespace Bedrock.UIBuilder.Components.Visuals;

/// <summary>
/// Visual separator line element.
/// </summary>
public class DividerComponent : GH_Component
{
    public DividerComponent()
        : base("Divider", "Divider", "Visual separator line element", "Grove", "Display") { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddIntegerParameter("Orientation", "O", "0 = Horizontal, 1 = Vertical", GH_ParamAccess.item, 0);
        pManager.AddNumberParameter("Thickness", "T", "Line thickness in pixels", GH_ParamAccess.item, 1.0);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Element", "E", "Divider element", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // These locals match the registered defaults (0 and 1.0), which apply when GetData leaves
        // them unchanged.
        var orientation = 0;
        var thickness = 1.0;

        DA.GetData(0, ref orientation);
        DA.GetData(1, ref thickness);

        // Orientation 1 gives Vertical, while 0 and any other value, such as 2, give Horizontal.
        // Thickness passes through unchecked, so zero or negative values reach the element.
        var element = new DividerElement
        {
            Orientation = orientation == 1 ? DividerOrientation.Vertical : DividerOrientation.Horizontal,
            Thickness = thickness,
        };

        DA.SetData(0, element);
    }

    /// <summary>
    /// Hidden exposure keeps the component off the toolbar; the fixed GUID must stay stable for
    /// saved definitions.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;
    public override Guid ComponentGuid => new Guid("A1B2C3D4-1002-4000-8000-000000000009");
    protected override System.Drawing.Bitmap? Icon => null;
}
