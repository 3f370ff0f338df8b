/*
 * Toggles the selected-object preview by keeping a static flag in step with the shared
 * PreviewSelectedConduit instance, then repainting Rhino and the Grasshopper canvas.
 */
using System.Windows.Forms;
using Grasshopper;
using Rhino;

namespace Bedrock.PreviewSelected
{
    internal static class PreviewSelectedManager
    {
        public static bool Enabled { get; private set; }

        public static void Enable()
        {
            Enabled = true;
            PreviewSelectedConduit.Instance.Enabled = true;
        }

        public static void Disable()
        {
            Enabled = false;
            PreviewSelectedConduit.Instance.Enabled = false;
        }

        public static void Toggle()
        {
            if (Enabled) Disable();
            else Enable();

            // Only Toggle repaints, and each redraw is skipped when no Rhino document or canvas is
            // active.
            RhinoDoc.ActiveDoc?.Views.Redraw();
            Instances.ActiveCanvas?.Refresh();
        }
    }
}
