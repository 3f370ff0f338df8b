namespace Bedrock.UIBuilder.Elements.Inputs;

/// <summary>
/// Radio button group. Exactly one option is selected at a time.
/// Output: the index and text of the selected option.
/// </summary>
public class RadioGroupElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Interactive. SelectedIndex indexes Items; exactly one option is selected, starting at index
    /// 0.
    /// </summary>
    public override bool IsInteractive => true;

    /// <summary>List of radio options.</summary>
    public List<string> Items { get; set; } = [];

    /// <summary>Index of the currently selected option.</summary>
    public int SelectedIndex { get; set; }
}
