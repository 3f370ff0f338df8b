using System.Drawing;
using Grasshopper;

namespace Bedrock.OverSight
{
    /// <summary>
    /// Backing store for <see cref="OverSightWidget"/> settings.
    ///
    /// OverSight draws each component's name as a floating label above the
    /// component on the Grasshopper canvas. On complex definitions — or for
    /// researchers moving toward visual programming — this makes canvas files
    /// significantly easier to parse without having to click every component.
    ///
    /// Settings are written via Grasshopper.Instances.Settings using a
    /// "Bedrock.OverSight." prefix to avoid collisions with other Bedrock settings.
    /// </summary>
    public static class OverSightConfig
    {
        /// <summary>
        /// Every key gets this prefix, which keeps it separate from the ProxyReplacement keys and
        /// other Bedrock settings.
        /// </summary>
        private const string Prefix = "Bedrock.OverSight.";

        // Exceptions are the names of components that should NOT get a label.
        // Using component names (not GUIDs) makes the XML human-readable and
        // easy to edit by hand without referencing a registry.
        private const string DefaultExceptions =
            "Scribble,Panel,Sketch,Button,Boolean Toggle,Number Slider";

        /// <summary>
        /// Whether the OverSight widget is active. Persisted to settings.
        /// Kept off by default for new users so the canvas starts clean.
        /// </summary>
        public static bool Enabled
        {
            // Off when the key has never been written.
            get => Instances.Settings.GetValue($"{Prefix}Enabled", false);
            set => Instances.Settings.SetValue($"{Prefix}Enabled", value);
        }

        /// <summary>
        /// Colour used to draw the component label text.
        /// Stored as an ARGB integer (System.Drawing.Color.ToArgb()).
        /// </summary>
        public static Color LabelColor
        {
            // Stored as a single ARGB integer, so alpha round-trips as well as the colour itself.
            // Defaults to opaque black.
            get => Color.FromArgb(Instances.Settings.GetValue($"{Prefix}Color", Color.Black.ToArgb()));
            set => Instances.Settings.SetValue($"{Prefix}Color", value.ToArgb());
        }

        /// <summary>
        /// Comma-separated list of component names that should NOT receive a
        /// label. Default excludes utility / UI components that already have
        /// self-descriptive appearance on their own (sliders, panels, buttons).
        ///
        /// Example: "Scribble,Panel,Sketch,Button,Boolean Toggle,Number Slider"
        /// </summary>
        public static string Exceptions
        {
            get => Instances.Settings.GetValue($"{Prefix}Exceptions", DefaultExceptions);
            // Assigning null restores the default list instead of storing null. Assigning an empty
            // string is kept, and it means no exceptions, so every object gets a label. The cached
            // set in OverSightWidget only sees changes after InvalidateExceptions.
            set => Instances.Settings.SetValue($"{Prefix}Exceptions", value ?? DefaultExceptions);
        }
    }
}
