using System.Drawing;

namespace Bedrock.UIBuilder.Elements.Inputs;

/// <summary>
/// Colour picker swatch. Output: <c>System.Drawing.Color</c>.
/// </summary>
public class ColorPickerElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Interactive: Color starts white and is overwritten live by the picker.
    /// </summary>
    public override bool IsInteractive => true;

    /// <summary>Current colour. Mutated live.</summary>
    public Color Color { get; set; } = Color.White;
}
