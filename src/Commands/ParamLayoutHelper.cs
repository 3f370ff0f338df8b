/*
 * Moves standalone parameter objects sideways on the canvas; only their X changes. OffsetParams
 * shifts each one by a fixed amount and refreshes its layout and solution. AlignParamsToComponent
 * arranges a set as a column beside a component's left or right edge. Each member is aligned to
 * the widest one's outer edge, and the column sits offset away from the component.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;

namespace Bedrock.Commands
{
    /// <summary>Shared layout primitives for adding/removing adjacent params.</summary>
    internal static class ParamLayoutHelper
    {
        public static void OffsetParams(List<IGH_Param> parms, float offset)
        {
            foreach (var p in parms)
            {
                var pivot = p.Attributes.Pivot;
                p.Attributes.Pivot = new PointF(pivot.X + offset, pivot.Y);
                p.Attributes.ExpireLayout();
                // The layout is recomputed immediately so Bounds reflect the new pivot.
                p.Attributes.PerformLayout();
                p.ExpireSolution(false);
            }
        }

        public static void AlignParamsToComponent(
            IGH_Component comp, List<IGH_Param> added, bool left, float offset)
        {
            // An empty list leaves everything unmoved.
            if (added.Count == 0) return;

            // The widest param sets the column width. On a tie, the first in list order wins
            // because OrderByDescending is stable.
            var widest = added.OrderByDescending(p => p.Attributes.Bounds.Width).First();
            var pb = widest.Attributes.Bounds;
            var pp = widest.Attributes.Pivot;

            var cb = comp.Attributes.Bounds;
            // Gives the distance from the widest param's pivot to the chosen edge of the
            // component's bounds, since the column is placed from that pivot.
            var cOff = left
                ? cb.Left - pp.X
                : cb.Right - pp.X;

            foreach (var p in added)
            {
                var pivot = p.Attributes.Pivot;
                var bounds = p.Attributes.Bounds;
                float newX;
                if (left)
                {
                    // Left side: each param's left edge lands at cb.Left − offset − widest width,
                    // and the widest one's right edge sits offset left of the component. Example:
                    // cb.Left 100, offset 10, widest 60 wide puts every left edge at 30.
                    newX = pivot.X
                         - (bounds.Left - pb.Left)
                         - (pb.Right - pp.X)
                         - offset
                         + cOff;
                }
                else
                {
                    // Right side: each right edge lands at cb.Right + offset + widest width.
                    // Example: cb.Right 200, offset 10, widest pivot 100 with bounds 80–140 gives
                    // cOff 100 and newX 230. The widest param's left edge then sits at 210.
                    newX = pivot.X
                         - (bounds.Right - pb.Right)
                         - (pb.Left - pp.X)
                         + offset
                         + cOff;
                }
                p.Attributes.Pivot = new PointF(newX, pivot.Y);
                p.Attributes.ExpireLayout();
                p.Attributes.PerformLayout();
            }
        }
    }
}
