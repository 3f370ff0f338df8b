/*
 * Bar chart data: values in a Grasshopper data tree with category and period labels. ValueRange
 * starts Unset, which makes the renderer derive the range from the values.
 */
using Rhino.Geometry;
using Grasshopper;

namespace Bedrock.UIBuilder.Elements.Visuals;

public class BarChartElement : ElementBase
{
    public DataTree<double> Values { get; set; } = new DataTree<double>();
    public List<string> Categories { get; set; } = new List<string>();
    public List<string> Periods { get; set; } = new List<string>();
    public ChartMode ChartMode { get; set; }
    public Interval ValueRange { get; set; } = Interval.Unset;
    public override bool IsInteractive => false;
}
