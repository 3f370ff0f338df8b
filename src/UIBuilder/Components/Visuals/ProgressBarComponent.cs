/*
 * Reads a progress value and an optional label and outputs them in a ProgressBarElement.
 */
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Visuals;

namespace Bedrock.UIBuilder.Components.Visuals;

/// <summary>
/// Progress bar element.
/// </summary>
public class ProgressBarComponent : GH_Component
{
    public ProgressBarComponent()
        : base("ProgressBar", "Progress", "Horizontal fill bar with optional label element", "Grove", "Display") { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        // Both inputs have defaults (0.0 and empty text), so the component still produces an
        // element when nothing is wired.
        pManager.AddNumberParameter("Value", "V", "Progress value (0–1)", GH_ParamAccess.item, 0.0);
        pManager.AddTextParameter("Label", "L", "Optional label text", GH_ParamAccess.item, string.Empty);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Element", "E", "ProgressBar element", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        var value = 0.0;
        var label = string.Empty;

        // The 0–1 range is only described in the input text. Values such as 1.5 or -0.2 are stored
        // without clamping.
        DA.GetData(0, ref value);
        DA.GetData(1, ref label);

        var element = new ProgressBarElement { Value = value, Label = label };

        DA.SetData(0, element);
    }

    /// <summary>
    /// Hidden exposure keeps the component off the toolbar; the fixed GUID must stay stable for
    /// saved definitions.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;
    public override Guid ComponentGuid => new Guid("A1B2C3D4-1002-4000-8000-000000000010");
    protected override System.Drawing.Bitmap? Icon => null;
}
