namespace Bedrock.UIBuilder.Elements.Containers;

/// <summary>
/// Wraps a single child in a scrollable viewport.
/// </summary>
public class ScrollElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Layout only. The viewport scrolls a single Child.
    /// </summary>
    public override bool IsInteractive => false;

    /// <summary>The child element to scroll.</summary>
    public IElement Child { get; set; }
}
