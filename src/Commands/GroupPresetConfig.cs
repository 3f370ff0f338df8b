using System.Drawing;
using Grasshopper;

namespace Bedrock.Commands
{
    /// <summary>
    /// Provides preset group colors.
    /// Colors are user-configurable via settings and persist across sessions.
    /// </summary>
    public static class GroupPresetConfig
    {
        public const int SlotCount = 5;

        const string Prefix = "Bedrock.GroupPreset.";

        /// <summary>
        /// Default preset colors: white, periwinkle, pink, green, orange.
        /// </summary>
        static readonly Color[] DefaultColors = new Color[]
        {
            Color.FromArgb(255, 255, 255, 255), // White
            Color.FromArgb(255, 117, 152, 255), // Periwinkle
            Color.FromArgb(255, 255, 166, 255), // Pink
            Color.FromArgb(255, 85, 194, 123),  // Green
            Color.FromArgb(255, 255, 177, 0),   // Orange
        };

        /// <summary>
        /// Gets the preset color for the given slot index (0-based).
        /// Returns the user-configured color if set, otherwise the default.
        /// </summary>
        public static Color GetColor(int slot)
        {
            // Keys look like Prefix + "2.Color"; the colour is stored as a packed ARGB int, and
            // the default applies until a value is saved.
            int argb = Instances.Settings.GetValue(Prefix + slot + ".Color", DefaultColors[slot].ToArgb());
            return Color.FromArgb(argb);
        }

        /// <summary>
        /// Sets the preset color for the given slot index (0-based) and persists it.
        /// </summary>
        public static void SetColor(int slot, Color color)
        {
            // Alpha is kept in the stored int, so a translucent colour round-trips through
            // GetColor.
            Instances.Settings.SetValue(Prefix + slot + ".Color", color.ToArgb());
        }

        /// <summary>
        /// Gets the display name for a preset slot. Returns empty string if not set.
        /// </summary>
        public static string GetName(int slot)
        {
            return Instances.Settings.GetValue(Prefix + slot + ".Name", "");
        }

        /// <summary>
        /// Sets the display name for a preset slot and persists it.
        /// </summary>
        public static void SetName(int slot, string name)
        {
            // Null is stored as an empty string, so GetName never returns null for a saved name.
            Instances.Settings.SetValue(Prefix + slot + ".Name", name ?? "");
        }
    }
}
