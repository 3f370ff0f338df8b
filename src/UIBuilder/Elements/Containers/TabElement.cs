namespace Bedrock.UIBuilder.Elements.Containers;

/// <summary>
/// Tabbed container. Each tab has a name and a child element pinned on its own wire:
/// add the name to Names and the child to Children at the same index.
/// Output: active name and active child element.
/// </summary>
public class TabElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Layout only. Names and Children are parallel: tab Names[i] shows Children[i], so both lists
    /// need the same count.
    /// </summary>
    public override bool IsInteractive => false;

    /// <summary>Tab title strings. Parallel list with Children.</summary>
    public List<string> Names { get; set; } = [];

    /// <summary>Child elements per tab. Parallel list with Names.</summary>
    public List<IElement> Children { get; set; } = [];
}
