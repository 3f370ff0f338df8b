namespace Bedrock.UIBuilder.Elements.Inputs;

/// <summary>
/// An on/off toggle switch. Output: bool.
/// </summary>
public class ToggleElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Interactive: the switch writes its state back to IsOn, which starts off.
    /// </summary>
    public override bool IsInteractive => true;

    /// <summary>Label shown alongside the switch.</summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>Current toggled state. Mutated live.</summary>
    public bool IsOn { get; set; }
}
