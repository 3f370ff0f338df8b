/*
 * Groups plain settings objects for a Grove UI's look; each one is created with its defaults
 * whenever a theme is made.
 */
using System.Drawing;

namespace Bedrock.UIBuilder.Styles;

/// <summary>
/// The look of a Grove UI: fonts, curves, palette, pie, input and layout settings. Defaults match the
/// defaults of the style components.
/// </summary>
public class GroveTheme
{
    /// <summary>A fresh theme with every setting at its default.</summary>
    public static GroveTheme Default => new();

    /// <summary>
    /// Text and chart labels have separate font settings, both starting as 12-point black Arial.
    /// </summary>
    public FontSettings Font { get; set; } = new();
    public FontSettings ChartFont { get; set; } = new();
    /// <summary>
    /// Curve and Axis share one type but are separate objects with the same defaults.
    /// </summary>
    public CurveSettings Curve { get; set; } = new();
    public CurveSettings Axis { get; set; } = new();
    public PaletteSettings Palette { get; set; } = new();
    public PieSettings Pie { get; set; } = new();
    public InputSettings Input { get; set; } = new();
    public LayoutSettings Layout { get; set; } = new();
}

public class FontSettings
{
    public string Face { get; set; } = "Arial";
    public double Size { get; set; } = 12.0;
    public bool Bold { get; set; }
    public bool Italic { get; set; }
    public TextAlign Align { get; set; }
    public Color Color { get; set; } = Color.Black;
    public bool AdaptiveSize { get; set; }
}

public class CurveSettings
{
    public int Thickness { get; set; } = 1;
    public Color Color { get; set; } = Color.DarkGray;
}

public class PaletteSettings
{
    public int Seed { get; set; } = 42;
    public double HueRange { get; set; } = 0.3;
    public double SatRange { get; set; } = 0.2;
    public double LumRange { get; set; } = 0.2;
    /// <summary>
    /// Each palette gets its own two-colour list, so editing one theme's colours leaves other
    /// themes alone.
    /// </summary>
    public List<Color> BaseColors { get; set; } = new() { Color.Teal, Color.Coral };
}

public class PieSettings
{
    public double InnerRadius { get; set; }
    /// <summary>
    /// The radii are plain numbers with no checks; LabelRadius defaults to just outside
    /// OuterRadius.
    /// </summary>
    public double OuterRadius { get; set; } = 1.0;
    public double LabelRadius { get; set; } = 1.15;
    public Color LabelColor { get; set; } = Color.Black;
}

public class InputSettings
{
    /// <summary>
    /// The three-argument FromArgb gives an opaque colour.
    /// </summary>
    public Color AccentColor { get; set; } = Color.FromArgb(0, 120, 212);
    public Color Background { get; set; } = Color.White;
    public Color Border { get; set; } = Color.LightGray;
    public double CornerRadius { get; set; } = 4.0;
    public double ControlHeight { get; set; } = 28.0;
    public double ControlSpacing { get; set; } = 6.0;
}

public class LayoutSettings
{
    /// <summary>
    /// WindowComponent uses Padding and Spacing for its stack, cast to whole pixels.
    /// </summary>
    public double Padding { get; set; } = 8.0;
    public double Spacing { get; set; } = 6.0;
    public Color Background { get; set; } = Color.White;
}
