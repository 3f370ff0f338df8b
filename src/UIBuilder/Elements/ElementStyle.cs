/*
 * Style overrides for a single element: font, colours, corner radius, padding and spacing. Each
 * value is nullable, or a string, so any of them can be left unset.
 */
using System.Drawing;

namespace Bedrock.UIBuilder.Elements;

public class ElementStyle
{
    public string FontFace { get; set; }
    public double? FontSize { get; set; }
    public bool? Bold { get; set; }
    public bool? Italic { get; set; }
    public System.Drawing.Color? ForegroundColor { get; set; }
    public System.Drawing.Color? BackgroundColor { get; set; }
    public System.Drawing.Color? BorderColor { get; set; }
    public double? CornerRadius { get; set; }
    public double? Padding { get; set; }
    public double? Spacing { get; set; }

}
