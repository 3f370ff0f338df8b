/*
 * Describes one straight snapping guide and draws it across the whole visible area of a Graphics
 * surface, horizontally at its Y or vertically at its X.
 */
using System.Drawing;

namespace Bedrock.Snapping
{
    public class SnapGuide
    {
        public SnapGuideOrientation Orientation { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Length { get; set; }

        public Pen LinePen { get; set; }

        public int ThresholdDistance { get; set; }

        public void DrawGuide(Graphics graphics, Pen overridePen = null )
        {
            // Use custom pen if set, otherwise use override pen
            var pen = LinePen ?? overridePen;
            // With neither pen set, the guide is skipped without drawing.
            if (pen == null) return;

            // Create points for visual snapping guide line
            PointF p1;
            PointF p2;
            if (Orientation == SnapGuideOrientation.Horizontal)
            {
                RectangleF visibleArea = graphics.VisibleClipBounds;
                // Y is truncated toward zero, so 12.8 draws at 12 and -3.5 at -3, and the line
                // always spans the clip bounds from left to right whatever Length holds.
                p1 = new PointF(visibleArea.Left, (int)Y);
                p2 = new PointF(visibleArea.Right, (int)Y);
            }
            else
            {
                RectangleF visibleArea = graphics.VisibleClipBounds;
                p1 = new PointF((int)X, visibleArea.Top);
                p2 = new PointF((int)X, visibleArea.Bottom);
            }
            graphics.DrawLine(pen, p1, p2);
        }
    }
}
