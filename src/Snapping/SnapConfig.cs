using System.Drawing;

namespace Bedrock.Snapping
{
    /// <summary>
    /// Configuration and constants for the Bedrock snapping system.
    /// </summary>
    public static class SnapConfig
    {
        /// <summary>Maximum distance in grid units for snapping activation.
        /// 600px = about 10 small clicks. </summary>
        public const float SnapRadius = 600f;

        /// <summary>
        /// Pixel threshold below which snapping is bypassed. Prevents over-snapping
        /// when user intentionally places components close together or overlaps them.
        /// Chosen based on Grasshopper's SelRadius (10) in GH_Scale class.
        /// </summary>
        public const int EdgeThreshold = 10; // Same small distance as in Grasshopper's default.

        /// <summary>
        /// Pixel threshold for center alignment suppression. Less than edge threshold
        /// to prevent overlapping while still allowing center snaps.
        /// </summary>
        public const int CenterThreshold = 5;

        /// <summary>
        /// Pixel threshold for wire snapping suppression.
        /// Chosen based on my prefered magnetic strength of the wires. </summary>
        public const int WireThreshold = 15;

        // Predefined pens for snap guides
        public static readonly Pen EdgePen = new Pen(Color.LightBlue) { DashPattern = new float[] { 8, 4 }};
        /// <summary>
        /// The short dash pattern tells center guides apart from edge guides, which use the same
        /// colour family.
        /// </summary>
        public static readonly Pen CenterPen = new Pen(Color.SkyBlue) { DashPattern = new float[] { 4, 8 } };
        public static readonly Pen WirePen = new Pen(Color.CadetBlue) { DashPattern = new float[] { 2,2 } };

        // Global toggle for the functionality.
        public static bool GlobalToggle { get; set; } = false;

        // Individual snap type controls.
        public static bool SnapToEdges { get; set; } = false;
        /// <summary>
        /// Centers are on by default, but IsActive stays false until GlobalToggle is also set.
        /// </summary>
        public static bool SnapToCenters { get; set; } = true;
        public static bool SnapToWires { get; set; } = false;

        /// <summary>
        /// Snapping is active only when the master switch is on and at least one snap type is
        /// enabled.
        /// </summary>
        public static bool IsActive =>
            GlobalToggle && (SnapToEdges || SnapToCenters || SnapToWires);
    }
}
