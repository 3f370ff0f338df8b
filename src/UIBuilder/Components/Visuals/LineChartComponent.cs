/*
 * Builds a LineChartElement from a tree of series values, optional category labels and a value
 * range. The series tree is required, and if it cannot be read SolveInstance returns without
 * setting the output. Each branch is copied with its path into a DataTree<double>, one branch per
 * series. Categories and the range pass through unchanged.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Bedrock.UIBuilder.Elements.Visuals;

namespace Bedrock.UIBuilder.Components.Visuals;

/// <summary>
/// Multi-series line / trend chart element.
/// </summary>
public class LineChartComponent : GH_Component
{
    public LineChartComponent()
        : base("LineChart", "Line Chart", "Multi-series line/trend chart element", "Grove", "Display") { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddNumberParameter("Series", "S", "Series data (data tree, one branch per series)", GH_ParamAccess.tree);
        pManager.AddTextParameter("Categories", "C", "Category labels", GH_ParamAccess.list);
        // ValueRange is not marked optional, but its Interval.Unset default keeps it satisfied
        // when unwired.
        pManager.AddIntervalParameter("ValueRange", "R", "Value range (auto if unset)", GH_ParamAccess.item, Interval.Unset);
        pManager[1].Optional = true;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Element", "E", "LineChart element", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // A series tree that cannot be read ends the solve before SetData, leaving the output
        // empty.
        if (!DA.GetDataTree(0, out Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number> seriesTree))
            return;

        var categories = new List<string>();
        var valueRange = Interval.Unset;

        DA.GetDataList(1, categories);
        DA.GetData(2, ref valueRange);

        // Branches {0}: 1,2,3 and {1}: 4,5 become two series of three and two points. No check
        // ties series lengths to the number of categories.
        var series = new Grasshopper.DataTree<double>();
        foreach (var path in seriesTree.Paths)
        foreach (var item in seriesTree.get_Branch(path))
            series.Add(item.Value, path);

        var element = new LineChartElement
        {
            Series = series,
            Categories = categories,
            ValueRange = valueRange,
        };

        DA.SetData(0, element);
    }

    /// <summary>
    /// Hidden exposure keeps the component off the toolbar; the fixed GUID must stay stable for
    /// saved definitions.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;
    public override Guid ComponentGuid => new Guid("A1B2C3D4-1002-4000-8000-000000000003");
    protected override System.Drawing.Bitmap? Icon => null;
}
