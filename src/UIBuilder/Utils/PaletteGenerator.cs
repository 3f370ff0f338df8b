/*
 * Produces chart colours by cycling through the base colours. For each colour it draws three
 * random numbers from a Random seeded by the settings, offsets hue, saturation and lightness by
 * them, and converts the result back from HSL. Equal settings give the same colours in the same
 * order, and a longer count extends the same sequence.
 */
using System.Drawing;
using Bedrock.UIBuilder.Styles;

namespace Bedrock.UIBuilder.Utils;

/// <summary>
/// Colours for charts: the base colours in turn, each shifted in hue, saturation and lightness by a
/// random amount within the ranges. The same seed gives the same colours.
/// </summary>
public static class PaletteGenerator
{
    public static List<Color> Generate(PaletteSettings settings, int count)
    {
        // A null settings object is replaced by defaults, and a null or empty base list falls back
        // to the default base colours.
        settings ??= new PaletteSettings();
        var bases = settings.BaseColors is { Count: > 0 } ? settings.BaseColors : new PaletteSettings().BaseColors;
        var rnd = new Random(settings.Seed);
        var colors = new List<Color>();
        // At least one colour is returned, even when count is zero or negative.
        for (int i = 0; i < Math.Max(1, count); i++)
        {
            var b = bases[i % bases.Count];
            // Hue is a fraction of a turn, and its offset is uniform within ±HueRange/2.
            // Saturation and lightness are clamped, but hue is wrapped at 101: 0.95 + 0.1 = 1.05
            // becomes 0.05.
            double h = b.GetHue() / 360.0 + (rnd.NextDouble() - 0.5) * settings.HueRange;
            double s = Clamp(b.GetSaturation() + (rnd.NextDouble() - 0.5) * settings.SatRange);
            double l = Clamp(b.GetBrightness() + (rnd.NextDouble() - 0.5) * settings.LumRange);
            // The alpha of the base colour is kept unchanged.
            colors.Add(FromHsl(h - Math.Floor(h), s, l, b.A));
        }
        return colors;
    }

    private static double Clamp(double v) => Math.Max(0, Math.Min(1, v));

    /// <summary>
    /// Standard HSL to RGB: red, green and blue sample the hue shifted by +1/3, 0 and -1/3. For l =
    /// 0.5, s = 1, q = 1 and p = 0, hue 0 gives red 255 and green and blue 0.
    /// </summary>
    private static Color FromHsl(double h, double s, double l, int alpha)
    {
        double q = l < 0.5 ? l * (1 + s) : l + s - l * s, p = 2 * l - q;
        int Channel(double t)
        {
            // One wrap is enough, because h lies in [0,1) and the offsets are at most 1/3.
            t = t < 0 ? t + 1 : t > 1 ? t - 1 : t;
            double v = t < 1 / 6.0 ? p + (q - p) * 6 * t : t < 0.5 ? q : t < 2 / 3.0 ? p + (q - p) * (2 / 3.0 - t) * 6 : p;
            return (int)Math.Round(v * 255);
        }
        return Color.FromArgb(alpha, Channel(h + 1 / 3.0), Channel(h), Channel(h - 1 / 3.0));
    }
}
