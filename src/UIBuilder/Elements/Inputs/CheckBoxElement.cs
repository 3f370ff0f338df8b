namespace Bedrock.UIBuilder.Elements.Inputs;

/// <summary>
/// A labelled checkbox. Value outputs a bool.
/// </summary>
public class CheckBoxElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Interactive: the renderer writes the user's clicks back into Checked.
    /// </summary>
    public override bool IsInteractive => true;

    /// <summary>The current checked state. Mutated live by the renderer.</summary>
    public bool Checked { get; set; }

    /// <summary>Optional label drawn to the right of the checkbox.</summary>
    public string Label { get; set; } = string.Empty;
}
