/*
 * Finds the wire closest to a canvas point. It walks every document object and gathers each wire
 * that feeds a standalone parameter or a component input. For each wire it asks
 * PainterPatch.GetPath for the path as drawn, flattens it into line segments, and takes the
 * shortest distance to any segment. The nearest wire within the radius wins.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.Kernel;

namespace Bedrock.WireShape;

internal static class WireHitTest
{
    /// <summary>
    /// Finds the nearest wire to locus within radius by testing the actual
    /// rendered path (flattened GraphicsPath) rather than straight-line segments.
    /// </summary>
    internal static bool FindWireAt(
        GH_Document doc, PointF locus, float radius,
        out IGH_Param source, out IGH_Param target)
    {
        source = null;
        target = null;
        // Starting best at radius means only wires strictly closer than radius can be chosen. If
        // none qualifies, source stays null and the method returns false.
        float best = radius;

        foreach (var obj in doc.Objects)
        {
            // Wires are taken from the receiving parameter's Sources, so component outputs need no
            // check. Each wire is reached once, from its recipient.
            if (obj is IGH_Param param)
            {
                CheckParamSources(param, locus, ref best, ref source, ref target);
            }
            else if (obj is IGH_Component comp)
            {
                foreach (var p in comp.Params.Input)
                    CheckParamSources(p, locus, ref best, ref source, ref target);
            }
        }

        return source != null;
    }

    private static void CheckParamSources(
        IGH_Param tgt, PointF locus, ref float best,
        ref IGH_Param source, ref IGH_Param target)
    {
        foreach (var src in tgt.Sources)
        {
            var p1 = src.Attributes.OutputGrip;
            var p2 = tgt.Attributes.InputGrip;
            float dist = DistanceToCustomWire(locus, p1, p2);
            // Because the comparison is strict, on equal distances the wire found first is kept.
            if (dist < best)
            {
                best = dist;
                source = src;
                target = tgt;
            }
        }
    }

    private static float DistanceToCustomWire(PointF locus, PointF wireSrc, PointF wireTgt)
    {
        try
        {
            using var path = PainterPatch.GetPath(wireSrc, wireTgt);
            // Flattening turns curve segments into straight pieces, so the distance to the path is
            // the smallest distance to any of those pieces.
            path.Flatten();

            var pts = path.PathPoints;
            if (pts == null || pts.Length < 2)
                return float.MaxValue;

            float best = float.MaxValue;
            for (int i = 0; i < pts.Length - 1; i++)
            {
                float d = PointToSegment(pts[i], pts[i + 1], locus);
                if (d < best)
                    best = d;
            }

            return best;
        }
        catch
        {
            // Any failure while building or reading the path scores this wire as infinitely far,
            // so the search skips it instead of stopping.
            return float.MaxValue;
        }
    }

    private static float PointToSegment(PointF p1, PointF p2, PointF p)
    {
        float dx = p2.X - p1.X;
        float dy = p2.Y - p1.Y;
        float lenSq = dx * dx + dy * dy;

        // A zero-length segment has no direction to project onto, so the distance to its single
        // point is used.
        if (lenSq <= 1e-10f)
        {
            float ex = p.X - p1.X, ey = p.Y - p1.Y;
            return (float)Math.Sqrt(ex * ex + ey * ey);
        }

        // t is the projection of p onto the segment's line, clamped so the nearest point stays on
        // the segment. For example, with p1=(0,0), p2=(10,0) and p=(15,3), t is 1.5 and clamps to
        // 1. The nearest point is then (10,0), and the distance is sqrt(25+9), about 5.83.
        float t = ((p.X - p1.X) * dx + (p.Y - p1.Y) * dy) / lenSq;
        if (t < 0) t = 0;
        else if (t > 1) t = 1;

        float projX = p.X - (p1.X + t * dx);
        float projY = p.Y - (p1.Y + t * dy);
        return (float)Math.Sqrt(projX * projX + projY * projY);
    }
}
