/*
 * Grasshopper component that gathers chart values, optional category and period labels, a value
 * range and a mode integer, and emits one BarChartElement on its single output. SolveInstance
 * reads the values tree first and stops with no output if it cannot be read. The remaining inputs
 * fall back to the defaults given both at registration and in the local variables. The tree is
 * copied branch by branch into a DataTree<double> with every path kept, so grouped or stacked
 * layouts receive the same branch structure that was wired in.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Bedrock.UIBuilder.Elements.Visuals;

namespace Bedrock.UIBuilder.Components.Visuals;

/// <summary>
/// Bar chart element with flat or grouped/stacked layouts.
/// </summary>
public class BarChartComponent : GH_Component
{
    public BarChartComponent()
        : base("BarChart", "Bar Chart", "Column, horizontal bar, or stacked bar chart element", "Grove", "Display") { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddNumberParameter("Values", "V", "Chart values (data tree for grouped/stacked)", GH_ParamAccess.tree);
        pManager.AddTextParameter("Categories", "C", "Category labels", GH_ParamAccess.list);
        pManager.AddTextParameter("Periods", "P", "Period labels", GH_ParamAccess.list);
        pManager.AddIntervalParameter("ValueRange", "R", "Value range (auto if unset)", GH_ParamAccess.item, Interval.Unset);
        // ValueRange and ChartMode are not marked optional, but their registered defaults keep
        // them satisfied when unwired.
        pManager.AddIntegerParameter("ChartMode", "M", "0 = Column, 1 = Bar, 2 = Stacked", GH_ParamAccess.item, 0);
        pManager[1].Optional = true;
        pManager[2].Optional = true;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Element", "E", "BarChart element", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // A values tree that cannot be read ends the solve before SetData, leaving the Element
        // output empty.
        if (!DA.GetDataTree(0, out Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number> valTree))
            return;

        var categories = new List<string>();
        var periods = new List<string>();
        var valueRange = Interval.Unset;
        var mode = 0;

        DA.GetDataList(1, categories);
        DA.GetDataList(2, periods);
        DA.GetData(3, ref valueRange);
        DA.GetData(4, ref mode);

        // Each GH_Number is unwrapped to its double and added under its original path, so paths
        // {0} and {1} with three numbers each become two three-item branches.
        var values = new Grasshopper.DataTree<double>();
        foreach (var path in valTree.Paths)
        foreach (var item in valTree.get_Branch(path))
            values.Add(item.Value, path);

        // ChartMode maps 2 to Stacked, 1 to Bar and any other integer, such as -1 or 7, to Column.
        var element = new BarChartElement
        {
            Values = values,
            Categories = categories,
            Periods = periods,
            ValueRange = valueRange,
            ChartMode = mode == 2 ? ChartMode.Stacked
                      : mode == 1 ? ChartMode.Bar
                      : ChartMode.Column,
        };

        DA.SetData(0, element);
    }

    /// <summary>
    /// Hidden exposure keeps the component off the toolbar; the fixed GUID identifies this
    /// component type in saved definitions.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;
    public override Guid ComponentGuid => new Guid("A1B2C3D4-1002-4000-8000-000000000002");
    protected override System.Drawing.Bitmap? Icon => null;
}
