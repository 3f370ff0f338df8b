using Grasshopper;
using Rhino.Geometry;

namespace Bedrock.UIBuilder.Elements.Visuals;

/// <summary>
/// Line / trend chart element with multiple series rendered as polylines over shared categories.
/// </summary>
public class LineChartElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Display-only. An unset ValueRange leaves the value axis to the renderer's automatic range
    /// over all Series values.
    /// </summary>
    public override bool IsInteractive => false;

    /// <summary>Series data. One branch per series.</summary>
    public DataTree<double> Series { get; set; } = new DataTree<double>();

    /// <summary>Category labels shared by all series.</summary>
    public List<string> Categories { get; set; } = [];

    /// <summary>Value axis range. If unset, the renderer auto-computes from the data.</summary>
    public Interval ValueRange { get; set; } = Interval.Unset;
}
