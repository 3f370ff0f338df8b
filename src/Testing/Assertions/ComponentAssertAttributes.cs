/*
 * Custom canvas attributes for component-inspecting asserts. They treat the owner's last input as
 * a special "component" input. A left click within 10 units of that input's grip starts a
 * ComponentInputLinker drag instead of the normal wire drag. While rendering, the stock wire for
 * that input is suppressed. Instead, a curve is drawn from its grip to the bounding box of each
 * source's top-level object, and those objects are highlighted when the assert is selected.
 * Brushes and pens are static, created on first use, and shared with the linker's drag preview.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Bedrock.Testing.Assertions
{
    internal class ComponentAssertAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// These backing fields are filled lazily by the properties below and shared across all
        /// instances and the link preview.
        /// </summary>
        private static Brush _highlightFill;
        private static Pen   _highlightEdge;
        private static Pen   _wireThin;
        private static Pen   _wireThick;

        public ComponentAssertAttributes(ComponentAssertBase owner) : base(owner) { }

        /// <summary>
        /// Relies on the component input being registered last, which ComponentAssertBase does
        /// after any extra inputs.
        /// </summary>
        private IGH_Param ComponentInput => Owner.Params.Input[Owner.Params.Input.Count - 1];

        // ── interaction ──
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                var grip = ComponentInput.Attributes.InputGrip;
                // 10 canvas units is the click radius around the grip; a click farther away gets
                // default handling.
                if (GH_GraphicsUtil.Distance(e.CanvasLocation, grip) <= 10f)
                {
                    // The grip position becomes the fixed start of the preview wire for the whole
                    // drag.
                    sender.ActiveInteraction = new ComponentInputLinker(sender, e, (ComponentAssertBase)Owner, grip);
                    return GH_ObjectResponse.Handled;
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        // ── rendering ──
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            switch (channel)
            {
                case GH_CanvasChannel.Groups:
                    // The custom source wires are drawn first, then the base rendering for this
                    // channel.
                    RenderComponentInputWires(graphics);
                    base.Render(canvas, graphics, channel);
                    break;
                // Base rendering is skipped here, so the last input's stock wire never appears;
                // its custom curve from the Groups channel stands in for it.
                case GH_CanvasChannel.Wires:
                    // Draw the wires of every input except the component input.
                    var inputs = Owner.Params.Input;
                    // Stops at Count - 1 so that every other input still draws its normal wires.
                    for (int i = 0; i < inputs.Count - 1; i++)
                        inputs[i].Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Wires);
                    break;
                default:
                    base.Render(canvas, graphics, channel);
                    break;
            }
        }

        private void RenderComponentInputWires(Graphics g)
        {
            var p = ComponentInput;
            // With no sources there is nothing to draw, and no highlight either.
            if (p.Sources.Count == 0) return;
            var anchor = p.Attributes.InputGrip;

            foreach (var src in p.Sources)
            {
                // Sources with no attributes or no top-level object are skipped rather than drawn
                // to a zero box.
                var target = src.Attributes?.GetTopLevel;
                if (target == null) continue;
                var box = target.Bounds;

                // The source highlight only shows while this assert is selected, matching the
                // thicker arrowed wire below.
                if (Selected)
                {
                    var r = GH_Convert.ToRectangle(box);
                    // Grows the box by 3 units on every side so the highlight frames the object
                    // instead of covering its edge.
                    r.Inflate(3, 3);
                    g.FillRectangle(HighlightFill, r);
                    g.DrawRectangle(HighlightEdge, r);
                }

                using var path = SourceWirePath(anchor, box);
                // Selected: a 3-unit opaque wire with an arrow. Otherwise: a 1-unit wire at alpha
                // 40.
                g.DrawPath(Selected ? WireThick : WireThin, path);
            }
        }

        /// <summary>
        /// Builds a Bezier from the grip to the nearest point on the target box. The first control
        /// point is pulled left by half the straight distance, so the curve leaves the grip heading
        /// left. For example, a distance of 100 puts it 50 units left of the anchor. The last two
        /// points coincide, so the curve ends aimed at that nearest point.
        /// </summary>
        private static GraphicsPath SourceWirePath(PointF anchor, RectangleF target)
        {
            var closest = GH_GraphicsUtil.BoxClosestPoint(anchor, target);
            float d = GH_GraphicsUtil.Distance(anchor, closest);
            var path = new GraphicsPath();
            path.AddBezier(anchor, new PointF(anchor.X - 0.5f * d, anchor.Y), closest, closest);
            return path;
        }

        // ── lazy GDI+ resources ──
        internal static Brush HighlightFill =>
            _highlightFill ?? (_highlightFill = new SolidBrush(Color.FromArgb(100, 255, 0, 150)));
        internal static Pen HighlightEdge =>
            _highlightEdge ?? (_highlightEdge = new Pen(Color.FromArgb(150, 0, 50)));
        /// <summary>
        /// The low alpha of 40 keeps unselected links faint so they do not compete with ordinary
        /// wires.
        /// </summary>
        internal static Pen WireThin => _wireThin ?? (_wireThin = new Pen(Color.FromArgb(40, 150, 0, 50), 1f)
        {
            StartCap = LineCap.Round, EndCap = LineCap.RoundAnchor,
        });
        /// <summary>
        /// Uses a custom arrow end cap instead of a stock anchor, so the selected link shows its
        /// direction.
        /// </summary>
        internal static Pen WireThick => _wireThick ?? (_wireThick = new Pen(Color.FromArgb(150, 0, 50), 3f)
        {
            StartCap = LineCap.Round, CustomEndCap = WireArrow(),
        });
        /// <summary>
        /// The cap is an open chevron through (-2,-2), (0,0) and (2,-2), scaled by the pen width,
        /// drawn as a stroke rather than a fill.
        /// </summary>
        private static CustomLineCap WireArrow()
        {
            float size = 2f;
            var path = new GraphicsPath();
            path.AddLines(new[] { new PointF(-size, -size), new PointF(0, 0), new PointF(size, -size) });
            var cap = new CustomLineCap(null, path, LineCap.ArrowAnchor);
            cap.SetStrokeCaps(LineCap.Flat, LineCap.Flat);
            path.Dispose();
            return cap;
        }
    }
}
