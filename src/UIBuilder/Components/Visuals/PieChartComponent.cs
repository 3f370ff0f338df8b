/*
 * Reads slice labels, slice values and an inner radius, and outputs them unchanged in a
 * PieChartElement. A zero radius gives a full pie, and a radius above zero gives a donut.
 */
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Visuals;

namespace Bedrock.UIBuilder.Components.Visuals;

/// <summary>
/// Pie chart element. Supports donut mode via InnerRadius > 0.
/// </summary>
public class PieChartComponent : GH_Component
{
    public PieChartComponent()
        : base("PieChart", "Pie Chart",
            "Pie chart element. InnerRadius > 0 produces a donut.", "Grove", "Display") { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddTextParameter("Labels", "L", "Slice labels", GH_ParamAccess.list);
        pManager.AddNumberParameter("Values", "V", "Slice values", GH_ParamAccess.list);
        // Labels and Values are required lists. InnerRadius falls back to 0.0, a full pie, when
        // unwired.
        pManager.AddNumberParameter("InnerRadius", "IR", "Inner radius (0 = full pie, > 0 = donut)", GH_ParamAccess.item, 0.0);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Element", "E", "PieChart element", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        var labels = new List<string>();
        var values = new List<double>();
        var innerRadius = 0.0;

        // The lists are read independently and not length-matched. InnerRadius is not clamped, so
        // negative values or values of 1 or more reach the element.
        DA.GetDataList(0, labels);
        DA.GetDataList(1, values);
        DA.GetData(2, ref innerRadius);

        var element = new PieChartElement
        {
            Labels = labels,
            Values = values,
            InnerRadius = innerRadius,
        };

        DA.SetData(0, element);
    }

    /// <summary>
    /// Hidden exposure keeps the component off the toolbar; the fixed GUID must stay stable for
    /// saved definitions.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;
    public override Guid ComponentGuid => new Guid("A1B2C3D4-1002-4000-8000-000000000004");
    protected override System.Drawing.Bitmap? Icon => null;
}
