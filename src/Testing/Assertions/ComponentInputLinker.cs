/*
 * Drag interaction begun from an assert's component input. While the mouse moves, it tracks the
 * cursor and the top-level object under it, excluding the owning assert. Through a post-paint
 * handler it draws a highlight and a preview wire ending at that object's nearest point, or at the
 * cursor. On release, it wires the hovered component's first output, or the hovered parameter
 * itself, into the owner's last input. The owner then re-solves unless that source is already
 * linked. Destroy always runs on release and detaches the paint handler.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Bedrock.Testing.Goo;

namespace Bedrock.Testing.Assertions
{
    /// <summary>
    /// Dragging from an assert component's component input links it to the object released over.
    /// </summary>
    internal class ComponentInputLinker : GH_AbstractInteraction
    {
        private readonly PointF _anchor;
        private readonly ComponentAssertBase _owner;
        private PointF _cursor;
        /// <summary>
        /// Null when the cursor is over empty canvas or over the owner itself; a null value means
        /// release does nothing.
        /// </summary>
        private IGH_DocumentObject _hover;

        public ComponentInputLinker(GH_Canvas canvas, GH_CanvasMouseEvent e,
                                    ComponentAssertBase owner, PointF anchor)
            : base(canvas, e, true)
        {
            _anchor  = anchor;
            _owner   = owner;
            _cursor  = e.CanvasLocation;
            // Must be paired with the removal in Destroy, or the preview would keep painting after
            // the drag ends.
            canvas.CanvasPostPaintObjects += PaintPreviewWire;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            _cursor = e.CanvasLocation;
            var hoverAttr = sender.Document?.FindAttribute(e.CanvasLocation, true);
            var hover = hoverAttr?.GetTopLevel?.DocObject;
            // Excluding the owner keeps an assert from linking to itself.
            _hover = (hover != null && hover != _owner) ? hover : null;
            // Forces a repaint so the preview wire follows the cursor on every move.
            sender.Refresh();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            try
            {
                if (_hover != null)
                {
                    var target = _owner.Params.Input[_owner.Params.Input.Count - 1]; // ComponentInput
                    var sourceParam = FindConnectableParam(_hover);
                    if (sourceParam != null)
                    {
                        // Duplicate links are detected by InstanceGuid, so releasing twice over
                        // the same object adds it once.
                        bool exists = false;
                        foreach (var existing in target.Sources)
                        {
                            if (existing.InstanceGuid == sourceParam.InstanceGuid)
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (!exists)
                        {
                            // Recorded before AddSource so that undo restores the state without
                            // the new link.
                            _owner.RecordUndoEvent("Component assertion link");
                            target.AddSource(sourceParam);
                            // Expiring with true triggers a new solution, so the assertion
                            // re-evaluates with the new source at once.
                            _owner.ExpireSolution(true);
                        }
                    }
                }
            }
            finally
            {
                // Runs even if linking throws, so the paint handler is always detached.
                Destroy();
            }
            return GH_ObjectResponse.Release;
        }

        public override void Destroy()
        {
            // Guards against the canvas already being gone; otherwise the handler is removed and
            // the canvas redrawn without the preview.
            if (Canvas != null)
            {
                Canvas.CanvasPostPaintObjects -= PaintPreviewWire;
                Canvas.Refresh();
            }
            base.Destroy();
        }

        private static IGH_Param FindConnectableParam(IGH_DocumentObject obj)
        {
            // A component contributes only its first output; a component with no outputs yields
            // null, and no link is made.
            if (obj is IGH_Component c && c.Params.Output.Count > 0)
                return c.Params.Output[0];
            if (obj is IGH_Param p)
                return p;
            return null;
        }

        private void PaintPreviewWire(GH_Canvas canvas)
        {
            var g = canvas.Graphics;
            if (g == null) return;

            if (_hover != null)
            {
                var r = GH_Convert.ToRectangle(_hover.Attributes.Bounds);
                r.Inflate(3, 3);
                g.FillRectangle(ComponentAssertAttributes.HighlightFill, r);
                g.DrawRectangle(ComponentAssertAttributes.HighlightEdge, r);
            }

            // While hovering, the wire snaps to the nearest point of the hovered box instead of
            // following the cursor.
            var targetPt = _hover != null
                ? GH_GraphicsUtil.BoxClosestPoint(_anchor, _hover.Attributes.Bounds)
                : _cursor;

            float d = GH_GraphicsUtil.Distance(_anchor, targetPt);
            // Skips drawing when the end is under 1 unit from the grip, for example right after
            // the press.
            if (d < 1f) return;

            using var path = new GraphicsPath();
            // Uses the same curve shape as the stored-link wires, so the preview matches the final
            // drawing.
            path.AddBezier(_anchor,
                           new PointF(_anchor.X - 0.5f * d, _anchor.Y),
                           targetPt, targetPt);

            g.DrawPath(ComponentAssertAttributes.WireThick, path);
        }
    }
}
