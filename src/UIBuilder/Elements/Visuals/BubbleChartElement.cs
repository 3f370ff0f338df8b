/*
 * Holds lists of X, Y, size and label values for a bubble chart, and is marked non-interactive.
 */
namespace Bedrock.UIBuilder.Elements.Visuals;

public class BubbleChartElement : ElementBase
{
    public List<double> X { get; set; } = new List<double>();
    public List<double> Y { get; set; } = new List<double>();
    public List<double> Size { get; set; } = new List<double>();
    public List<string> Labels { get; set; } = new List<string>();
    public override bool IsInteractive => false;
}
