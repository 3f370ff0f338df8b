namespace Bedrock.UIBuilder.Elements.Visuals;

/// <summary>
/// Pie chart. When <see cref="InnerRadius"/> > 0 it renders as a donut.
/// </summary>
public class PieChartElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Display-only. Labels and Values pair by index; InnerRadius 0.5 gives a hole half the outer
    /// radius.
    /// </summary>
    public override bool IsInteractive => false;

    /// <summary>Slice labels, one per value.</summary>
    public List<string> Labels { get; set; } = [];

    /// <summary>Slice values.</summary>
    public List<double> Values { get; set; } = [];

    /// <summary>
    /// Inner radius as a fraction of outer radius (0 = full pie, &gt; 0 = donut).
    /// </summary>
    public double InnerRadius { get; set; }
}
