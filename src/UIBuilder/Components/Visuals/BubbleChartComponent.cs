/*
 * Collects X, Y, size and label lists and wraps them unchanged in a BubbleChartElement on the
 * single output.
 */
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Visuals;

namespace Bedrock.UIBuilder.Components.Visuals;

/// <summary>
/// Bubble / scatter chart element.
/// </summary>
public class BubbleChartComponent : GH_Component
{
    public BubbleChartComponent()
        : base("BubbleChart", "Bubble", "Scatter/bubble visualisation element", "Grove", "Display") { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddNumberParameter("X", "X", "X coordinates", GH_ParamAccess.list);
        pManager.AddNumberParameter("Y", "Y", "Y coordinates", GH_ParamAccess.list);
        pManager.AddNumberParameter("Size", "S", "Bubble sizes", GH_ParamAccess.list);
        pManager.AddTextParameter("Labels", "L", "Point labels", GH_ParamAccess.list);
        // Only Labels is optional; X, Y and Size are required lists.
        pManager[3].Optional = true;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Element", "E", "BubbleChart element", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // The lists start empty, so an input that yields no data leaves an empty list rather than
        // null.
        var x = new List<double>();
        var y = new List<double>();
        var size = new List<double>();
        var labels = new List<string>();

        // The four lists are read independently and never compared, so unequal counts of X, Y,
        // Size and Labels reach the element as they are.
        DA.GetDataList(0, x);
        DA.GetDataList(1, y);
        DA.GetDataList(2, size);
        DA.GetDataList(3, labels);

        var element = new BubbleChartElement
        {
            X = x,
            Y = y,
            Size = size,
            Labels = labels,
        };

        DA.SetData(0, element);
    }

    /// <summary>
    /// Hidden exposure keeps the component off the toolbar; the fixed GUID identifies this
    /// component type in saved definitions.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;
    public override Guid ComponentGuid => new Guid("A1B2C3D4-1002-4000-8000-000000000005");
    protected override System.Drawing.Bitmap? Icon => null;
}
