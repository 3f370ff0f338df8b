namespace Bedrock.UIBuilder.Elements.Inputs;

/// <summary>
/// Drop-down (combo box) element. Outputs the selected index (int) by default;
/// the <c>Text</c> output pin is also populated.
/// </summary>
public class DropDownElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Interactive. SelectedIndex indexes Items; its default 0 points at the first item when Items
    /// is non-empty.
    /// </summary>
    public override bool IsInteractive => true;

    /// <summary>List of items shown in the drop-down.</summary>
    public List<string> Items { get; set; } = [];

    /// <summary>Selected index. The Text output pin carries the corresponding item string.</summary>
    public int SelectedIndex { get; set; }
}
