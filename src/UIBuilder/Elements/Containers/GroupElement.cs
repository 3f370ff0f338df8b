namespace Bedrock.UIBuilder.Elements.Containers;

/// <summary>
/// Wraps a single child in a titled group box.
/// </summary>
public class GroupElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Layout only. Wraps exactly one Child; an empty Title leaves the box untitled.
    /// </summary>
    public override bool IsInteractive => false;

    /// <summary>Optional title text. Empty = untitled group.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>The child element rendered inside the group.</summary>
    public IElement Child { get; set; }
}
