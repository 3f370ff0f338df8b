/*
 * Turns a list of strings plus direction and distribution integers into a LabelElement on the
 * single output.
 */
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Visuals;

namespace Bedrock.UIBuilder.Components.Visuals;

/// <summary>
/// Read-only text display element.
/// </summary>
public class LabelComponent : GH_Component
{
    public LabelComponent()
        : base("Label", "Label", "Read-only text display element", "Grove", "Display") { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddTextParameter("Text", "T", "Text strings to display", GH_ParamAccess.list);
        pManager.AddIntegerParameter("Direction", "D", "0 = LTR, 1 = TTB", GH_ParamAccess.item, 0);
        // The default of 1 selects Packed, the same default LabelElement uses.
        pManager.AddIntegerParameter("Distribution", "Dist", "0 = Even, 1 = Packed", GH_ParamAccess.item, 1);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Element", "E", "Label element", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // These locals match the registered defaults and apply when an input gives no data.
        var text = new List<string>();
        var direction = 0;
        var distribution = 1;

        DA.GetDataList(0, text);
        DA.GetData(1, ref direction);
        DA.GetData(2, ref distribution);

        // Direction 1 selects TTB and any other value LTR. Distribution 0 selects Even and any
        // other value Packed. Out-of-range integers therefore fall to different cases on each
        // axis: 2 gives LTR and Packed.
        var element = new LabelElement
        {
            Text = text,
            Direction = direction == 1 ? TextDirection.TTB : TextDirection.LTR,
            Distribution = distribution == 0 ? TextDistribution.Even : TextDistribution.Packed,
        };

        DA.SetData(0, element);
    }

    /// <summary>
    /// Hidden exposure keeps the component off the toolbar; the fixed GUID must stay stable for
    /// saved definitions.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;
    public override Guid ComponentGuid => new Guid("A1B2C3D4-1002-4000-8000-000000000001");
    protected override System.Drawing.Bitmap? Icon => null;
}
