namespace Bedrock.UIBuilder.Elements.Containers;

/// <summary>
/// Arranges child elements in a fixed-column grid. Items are placed left-to-right,
/// top-to-bottom in flat path order.
/// </summary>
public class GridElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Layout only. Cells fill row by row: with 2 columns the third child starts the second row;
    /// the 2x2 default holds four.
    /// </summary>
    public override bool IsInteractive => false;

    /// <summary>Child elements in flat path order.</summary>
    public List<IElement> Children { get; set; } = [];

    /// <summary>Number of columns.</summary>
    public int Columns { get; set; } = 2;

    /// <summary>Number of rows.</summary>
    public int Rows { get; set; } = 2;

    /// <summary>Gap in device-independent pixels between cells.</summary>
    public double Spacing { get; set; } = 6.0;
}
