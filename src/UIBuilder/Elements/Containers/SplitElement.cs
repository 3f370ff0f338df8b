namespace Bedrock.UIBuilder.Elements.Containers;

/// <summary>
/// Divides its area between two child elements with a draggable splitter.
/// </summary>
public class SplitElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Layout only. Ratio stays in [0, 1]; the default 0.5 gives First and Second equal halves
    /// along Orientation.
    /// </summary>
    public override bool IsInteractive => false;

    /// <summary>First (left / top) child element.</summary>
    public IElement First { get; set; }

    /// <summary>Second (right / bottom) child element.</summary>
    public IElement Second { get; set; }

    /// <summary>Axis along which the children are split.</summary>
    public SplitOrientation Orientation { get; set; }

    /// <summary>Split ratio in [0, 1]. 0.5 = equal halves.</summary>
    public double Ratio { get; set; } = 0.5;
}
