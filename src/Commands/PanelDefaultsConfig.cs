/*
 * Keeps an optional default panel colour in Grasshopper's settings, under keys starting with
 * Prefix. OnObjectsAdded, an ObjectsAdded handler, paints each newly added panel with that colour,
 * but only while HasDefaultColour is true.
 */
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Bedrock.Commands
{
    public static class PanelDefaultsConfig
    {
        private const string Prefix = "Bedrock.PanelDefaults.";

        public static bool HasDefaultColour
        {
            get => Instances.Settings.GetValue(Prefix + "HasColour", false);
            set => Instances.Settings.SetValue(Prefix + "HasColour", value);
        }

        public static Color DefaultColour
        {
            // The colour is stored as an ARGB int. When the key is unset, a fixed opaque colour is
            // returned.
            get => Color.FromArgb(Instances.Settings.GetValue(
                Prefix + "Colour", Color.FromArgb(255, 0xFF, 0xFA, 0xE6).ToArgb()));
            set => Instances.Settings.SetValue(Prefix + "Colour", value.ToArgb());
        }

        public static void Clear()
        {
            // Only the flag is turned off. The stored colour stays and applies again once the flag
            // is set.
            HasDefaultColour = false;
        }

        public static void OnObjectsAdded(object? sender, GH_DocObjectEventArgs e)
        {
            if (!HasDefaultColour) return;
            // The colour is read once per event, not once per panel.
            var c = DefaultColour;
            foreach (var obj in e.Objects)
            {
                if (obj is GH_Panel panel)
                {
                    panel.Properties.Colour = c;
                    panel.Attributes.ExpireLayout();
                }
            }
        }
    }
}
