/*
 * Shows one message at a time over the active canvas. Show hides any banner already up, hooks
 * Paint into the canvas's post-paint overlay and starts a timer whose tick calls Hide. Hide
 * unhooks Paint, repaints and clears the fields, which are shared by every caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Grasshopper;
using Grasshopper.GUI.Canvas;

namespace Bedrock
{
    /// <summary>
    /// A short-lived message drawn at the top of the active canvas. Call on the UI thread.
    /// </summary>
    internal static class CanvasBanner
    {
        private const int DisplayMilliseconds = 3000;

        private static GH_Canvas? _canvas;
        private static Timer? _timer;
        private static Color _colour;

        /// <summary>The message shown now, or null when no banner is up.</summary>
        public static string? Message { get; private set; }

        public static void ShowInfo(string message) => Show(message, Color.FromArgb(230, 40, 90, 160));

        public static void ShowWarning(string message) => Show(message, Color.FromArgb(230, 190, 90, 20));

        private static void Show(string message, Color colour)
        {
            var canvas = Instances.ActiveCanvas;
            if (canvas == null) return;
            // Clearing first makes a second call replace the banner and restart the three-second
            // count instead of stacking Paint handlers.
            Hide();
            Message = message;
            _colour = colour;
            _canvas = canvas;
            canvas.CanvasPostPaintOverlay += Paint;
            _timer = new Timer { Interval = DisplayMilliseconds };
            _timer.Tick += (s, e) => Hide();
            _timer.Start();
            canvas.Refresh();
        }

        private static void Hide()
        {
            _timer?.Stop();
            _timer?.Dispose();
            _timer = null;
            Message = null;
            if (_canvas == null) return;
            _canvas.CanvasPostPaintOverlay -= Paint;
            _canvas.Refresh();
            _canvas = null;
        }

        private static void Paint(GH_Canvas canvas)
        {
            if (Message == null) return;
            var g = canvas.Graphics;
            var transform = g.Transform;
            // Resetting lays the box out in control pixels whatever the zoom and pan; the saved
            // transform is put back at the end so later overlay drawing is unaffected.
            g.ResetTransform();
            using (var font = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold))
            using (var back = new SolidBrush(_colour))
            {
                var size = g.MeasureString(Message, font);
                // The box is centred with 12 pixels of padding each side: on an 800-wide canvas
                // with text 200 wide, x = 288 and width 224, so the box spans 288 to 512.
                var box = new RectangleF((canvas.Width - size.Width) / 2 - 12, 12, size.Width + 24, size.Height + 12);
                g.FillRectangle(back, box);
                g.DrawString(Message, font, Brushes.White, box.X + 12, box.Y + 6);
            }
            g.Transform = transform;
        }
    }
}
