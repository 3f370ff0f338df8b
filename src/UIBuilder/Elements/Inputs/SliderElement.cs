namespace Bedrock.UIBuilder.Elements.Inputs;

/// <summary>
/// Numeric slider. Outputs a double value in [Min, Max].
/// </summary>
public class SliderElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Interactive. With Min 0 and Step 1, Value snaps to 0, 1, 2; with Min 0.5 it snaps to 0.5,
    /// 1.5. Step 0 disables snapping.
    /// </summary>
    public override bool IsInteractive => true;

    /// <summary>Minimum value of the slider. Required.</summary>
    public double Min { get; set; }

    /// <summary>Maximum value of the slider.</summary>
    public double Max { get; set; } = 100.0;

    /// <summary>
    /// Step size. Value snaps to multiples of this increment from Min.
    /// 0 = continuous (no snapping).
    /// </summary>
    public double Step { get; set; } = 1.0;

    /// <summary>Current committed value. Mutated live by the renderer.</summary>
    public double Value { get; set; } = 50.0;

    /// <summary>Axis orientation of the slider.</summary>
    public SliderOrientation Orientation { get; set; }

    /// <summary>Optional label drawn next to the slider.</summary>
    public string Label { get; set; } = string.Empty;
}
