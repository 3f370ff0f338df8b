using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Widgets;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Bedrock.OverSight
{
    /// <summary>
    /// Canvas widget that renders component names as floating labels above
    /// each object on the Grasshopper canvas.
    /// </summary>
    public sealed class OverSightWidget : GH_Widget
    {
        /// <summary>
        /// Centre plus Far puts the bottom-centre of the text at the point passed to DrawString.
        /// With y at the component's top edge, the label sits just above it.
        /// </summary>
        private static readonly StringFormat _format = new StringFormat
        {
            Alignment     = StringAlignment.Center,
            LineAlignment = StringAlignment.Far,
        };

        /// <summary>
        /// Built lazily on the first render and reused afterwards. It is null until then and again
        /// after InvalidateExceptions.
        /// </summary>
        private HashSet<string> _exceptions;

        // ── GH_Widget contract ───────────────────────────────────────────────

        /// <summary>
        /// Visibility is backed by <see cref="OverSightConfig.Enabled"/>.
        /// </summary>
        public sealed override bool   Visible {
            get => OverSightConfig.Enabled;
            set => OverSightConfig.Enabled = value;
        }
        public sealed override string Name        => "OverSight";
        public sealed override string Description =>
            "Display component names as floating labels above each object on the canvas.";

        public sealed override System.Drawing.Bitmap Icon_24x24
        {
            get
            {
                var stream = typeof(OverSightWidget).Assembly
                    .GetManifestResourceStream("Bedrock.Assets.OverSight_24.png");
                // A new Bitmap is created on every get. Returns null if the resource is not
                // embedded.
                return stream is null ? null : new System.Drawing.Bitmap(stream);
            }
        }

        /// <summary>
        /// Always returns false. OverSight renders labels above components but
        /// does not handle mouse events, so clicks should fall through to the
        /// component directly underneath. Returning true would cause
        /// Grasshopper to swallow clicks intended for whatever lies beneath
        /// the label's bounding box.
        /// </summary>
        public override bool Contains(Point pt_control, PointF pt_canvas) => false;

        public override void Render(GH_Canvas canvas)
        {
            GH_Document   doc      = canvas.Document;
            GH_Viewport   viewport = canvas.Viewport;

            if (doc is null) return;
            // No labels at half the default zoom or less.
            if (viewport.Zoom <= GH_Viewport.ZoomDefault * 0.5f) return;
            if (GH_Canvas.ZoomFadeLow == 0) return;

            _exceptions ??= BuildExceptionSet();

            using var brush = new SolidBrush(OverSightConfig.LabelColor);

            foreach (IGH_DocumentObject obj in doc.Objects)
            {
                if (obj is GH_Group) continue;              // special case: groups
                // Matching uses Name, not NickName, and ignores case, so renaming a component on
                // the canvas does not exempt it.
                if (_exceptions.Contains(obj.Name)) continue;

                RectangleF bounds = obj.Attributes.Bounds;
                // The 50-unit margin still labels objects slightly outside the view, whose labels
                // may reach into it.
                if (!viewport.IsVisible(ref bounds, 50.0f)) continue;

                float x = bounds.X + 0.5f * bounds.Width;
                float y = bounds.Y;
                string text = obj.Name;

                // Insert manual line-breaks for very wide labels so they don't
                // overflow horizontally above narrow components. Cheap heuristic:
                // measure the string, compare against the component width, and
                // break roughly evenly on whitespace and underscores if the label
                // is more than ~25% wider than the component itself.
                Size txt_size = GH_FontServer.MeasureString(text, GH_FontServer.StandardItalic);
                // Example: a label measuring 150 above a component 100 wide is wrapped, because
                // 150 > 125. A label measuring 120 is not.
                if (txt_size.Width > bounds.Width * 1.25f)
                    text = WrapLabel(text, txt_size.Width, bounds.Width);

                canvas.Graphics.DrawString(
                    text,
                    GH_FontServer.StandardItalic,
                    brush,
                    x,
                    y,
                    _format
                );
            }
        }

        // ── Exception list ───────────────────────────────────────────────────

        /// <summary>
        /// Drops the cached exception set so the next paint pass picks up
        /// any change to <see cref="OverSightConfig.Exceptions"/>.
        /// Settings dialogs can call this after saving.
        /// </summary>
        public void InvalidateExceptions() => _exceptions = null;

        private static HashSet<string> BuildExceptionSet()
        {
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string raw = OverSightConfig.Exceptions;
            // An empty setting yields an empty set, so every object except groups gets a label.
            if (string.IsNullOrEmpty(raw)) return set;

            // Comma-separated names, trimmed and case-insensitive so
            // "scribble" and "Scribble" both match.
            foreach (var token in raw.Split(','))
            {
                var trimmed = token.Trim();
                // Empty tokens from ",," or a trailing comma are dropped.
                if (trimmed.Length > 0) set.Add(trimmed);
            }
            return set;
        }

        /// <summary>
        /// Inserts newlines so a long label roughly fits within the width of
        /// the component it sits above. Splits on whitespace and underscores;
        /// breaks the line when the current line has used up about one "width
        /// per expected line".
        /// </summary>
        private static string WrapLabel(string text, int measuredWidth, float maxWidth)
        {
            // Target characters per line is the text length divided by the expected line count.
            // Example: 30 chars measuring 300 over a width of 100 gives 3 lines, so 10 chars per
            // line. Max(1, …) stops a ratio below 0.5 rounding to 0 and dividing by zero.
            int linewidth = text.Length / (int)Math.Max(1, Math.Round((double)measuredWidth / maxWidth));

            int acculen = 0;
            var joined = new System.Text.StringBuilder();
            // Underscores come back as spaces in the result.
            foreach (var word in text.Split(' ', '_'))
            {
                // The break is tested before appending a word, so a line can overrun linewidth by
                // up to one word.
                if (acculen > linewidth)
                {
                    joined.Append(Environment.NewLine);
                    acculen = 0;
                }
                else if (joined.Length > 0)
                {
                    joined.Append(' ');
                }

                joined.Append(word);
                acculen += word.Length + 1;
            }
            // Trim drops the leading separator left when the text starts with a space or
            // underscore.
            return joined.ToString().Trim();
        }
    }
}
