namespace Bedrock.UIBuilder.Elements.Inputs;

/// <summary>
/// A single-click button.
/// </summary>
public class ButtonElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Interactive: the renderer writes Value on click. In Click mode Value is true for one
    /// recompute frame only, so consumers must act on that frame.
    /// </summary>
    public override bool IsInteractive => true;

    /// <summary>The label text shown on the button face.</summary>
    public string Label { get; set; } = "Button";

    /// <summary>
    /// The value output from Bedrock. A momentary button outputs <c>true</c> only on the
    /// single recompute frame immediately following a click — all other frames output <c>false</c>.
    /// A toggle button outputs <c>true</c> for as long as it is active.
    /// Mutated live by the renderer on click.
    /// </summary>
    public bool Value { get; set; }

    /// <summary>
    /// Whether clicking stays active until clicked again (<see cref="ButtonMode.Toggle"/>)
    /// or resets after one recompute frame (<see cref="ButtonMode.Click"/>).
    /// </summary>
    public ButtonMode Mode { get; set; }
}
