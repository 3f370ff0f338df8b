namespace Bedrock.UIBuilder.Elements.Inputs;

/// <summary>
/// Single-line or multi-line text input. Outputs a string.
/// </summary>
public class TextBoxElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Interactive. Under the default OnReturn mode Value changes only on Enter or focus loss, so
    /// consumers never see per-keystroke text.
    /// </summary>
    public override bool IsInteractive => true;

    /// <summary>Placeholder shown when the box is empty.</summary>
    public string Placeholder { get; set; } = string.Empty;

    /// <summary>Whether the box accepts multiple lines (Enter adds a newline).</summary>
    public bool IsMultiLine { get; set; }

    /// <summary>
    /// Whether the output updates on every keystroke or only on Commit (Enter / focus-loss).
    /// Default: OnReturn.
    /// </summary>
    public CommitMode CommitMode { get; set; } = CommitMode.OnReturn;

    /// <summary>Current text value. Mutated live by the renderer.</summary>
    public string Value { get; set; } = string.Empty;
}
