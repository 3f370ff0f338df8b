namespace Bedrock.UIBuilder.Elements.Inputs;

/// <summary>
/// Numeric stepper with up/down arrows. Outputs a double.
/// </summary>
public class NumericStepperElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Interactive. Each arrow click adds or subtracts Increment; with the defaults 0, 100 and 1
    /// that is 100 steps from Min to Max.
    /// </summary>
    public override bool IsInteractive => true;

    /// <summary>Minimum value.</summary>
    public double Min { get; set; }

    /// <summary>Maximum value.</summary>
    public double Max { get; set; } = 100.0;

    /// <summary>Amount added or subtracted per click.</summary>
    public double Increment { get; set; } = 1.0;

    /// <summary>Current committed value. Mutated live.</summary>
    public double Value { get; set; }

    /// <summary>Number of decimal places shown in the value display.</summary>
    public int DecimalPlaces { get; set; } = 2;
}
