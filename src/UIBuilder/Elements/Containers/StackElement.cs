namespace Bedrock.UIBuilder.Elements.Containers;

/// <summary>
/// Arranges child elements in a stack along one axis.
/// Each child gets its natural size (from its own Size property) plus a proportional slice
/// of any remaining space based on RelativeSizes.
/// </summary>
public class StackElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Layout only. RelativeSizes pairs with Children by index; weights 1 and 3 give the first
    /// child a quarter of the leftover space, the second three quarters.
    /// </summary>
    public override bool IsInteractive => false;

    /// <summary>Layout direction.</summary>
    public StackOrientation Orientation { get; set; }

    /// <summary>Child elements in flat path order.</summary>
    public List<IElement> Children { get; set; } = [];

    /// <summary>Relative grow weight per child. Parallel list to Children.</summary>
    public List<double> RelativeSizes { get; set; } = [];

    /// <summary>Gap in device-independent pixels between children.</summary>
    public double Spacing { get; set; } = 6.0;
}
