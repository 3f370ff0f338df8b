/*
 * Saves and loads a theme by reflection. Each writable property of GroveTheme is treated as a
 * settings group, and every public property of that group's object becomes one child element. Save
 * turns each value into text with Format. Load starts from a new GroveTheme and sets values in
 * place on the settings objects its group getters return, using Parse. Both use the same property
 * filter, so element names are simply property names, and anything missing from the file keeps its
 * default.
 */
using System.Drawing;
using System.Globalization;
using System.Xml.Linq;

namespace Bedrock.UIBuilder.Styles;

/// <summary>
/// Saves a theme to an XML file and loads it back: one element per settings group, one child per
/// setting, colours as ARGB hex and colour lists comma-separated. Both throw on failure.
/// </summary>
public static class ThemeSerializer
{
    public static void Save(GroveTheme theme, string path)
    {
        var root = new XElement("GroveTheme");
        // Save applies the same writable-group filter as Load, so every group written here is one
        // Load looks for.
        foreach (var group in typeof(GroveTheme).GetProperties().Where(p => p.CanWrite))
        {
            var settings = group.GetValue(theme);
            root.Add(new XElement(group.Name, settings.GetType().GetProperties()
                .Select(p => new XElement(p.Name, Format(p.GetValue(settings))))));
        }
        new XDocument(root).Save(path);
    }

    public static GroveTheme Load(string path)
    {
        var root = XDocument.Load(path).Root;
        // The XName-to-string comparison rejects a file whose root has any other name before any
        // value is read.
        if (root?.Name != "GroveTheme") throw new InvalidDataException("Not a Grove theme file: " + path);
        var theme = new GroveTheme();
        foreach (var group in typeof(GroveTheme).GetProperties().Where(p => p.CanWrite))
        {
            var el = root.Element(group.Name);
            // A group missing from the file is skipped, so its settings keep the values new
            // GroveTheme() gave them.
            if (el == null) continue;
            var settings = group.GetValue(theme);
            foreach (var p in settings.GetType().GetProperties())
                if (el.Element(p.Name) is XElement v)
                    p.SetValue(settings, Parse(v.Value, p.PropertyType));
        }
        return theme;
    }

    /// <summary>
    /// Opaque red, whose ARGB is 0xFFFF0000, is written as "FFFF0000". Other values use the
    /// invariant culture, so a double such as 1.5 is always written with a dot.
    /// </summary>
    private static string Format(object value) => value switch
    {
        Color c => c.ToArgb().ToString("X8"),
        List<Color> list => string.Join(",", list.Select(c => c.ToArgb().ToString("X8"))),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture)
    };

    private static object Parse(string text, Type type)
    {
        // Parsing eight hex digits as an int gives the same bit pattern ToArgb produced:
        // "FFFF0000" becomes -65536. FromArgb therefore restores the alpha too.
        if (type == typeof(Color)) return Color.FromArgb(int.Parse(text, NumberStyles.HexNumber));
        // Empty entries are dropped, so an empty element loads as an empty list rather than
        // failing.
        if (type == typeof(List<Color>))
            return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => Color.FromArgb(int.Parse(s, NumberStyles.HexNumber))).ToList();
        // Enums are read back by the member name Convert.ToString wrote, and the match is
        // case-sensitive.
        if (type.IsEnum) return Enum.Parse(type, text);
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }
}
