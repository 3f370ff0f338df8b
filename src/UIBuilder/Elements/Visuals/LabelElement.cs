namespace Bedrock.UIBuilder.Elements.Visuals;

/// <summary>
/// Read-only text display element. Supports left-to-right and top-to-bottom direction,
/// and even or packed distribution of items in the given direction.
/// </summary>
public class LabelElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Display-only: a label shows the wired-in Text and has no property the renderer writes back,
    /// unlike the input elements.
    /// </summary>
    public override bool IsInteractive => false;

    /// <summary>Text strings to display.</summary>
    public List<string> Text { get; set; } = [];

    /// <summary>Direction in which the text items are laid out.</summary>
    public TextDirection Direction { get; set; } = TextDirection.LTR;

    /// <summary>
    /// Even = equal space per item; Packed = spacing derived from font height.
    /// </summary>
    public TextDistribution Distribution { get; set; } = TextDistribution.Packed;
}
