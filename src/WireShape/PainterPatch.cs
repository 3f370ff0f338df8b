/*
 * Hooks GH_Painter.ConnectionPath with a Harmony prefix so that every wire the canvas draws uses a
 * shape built here. The prefix and GetPath both read the static WireShapeConfig on each call, so a
 * change of shape or size shows up at the next draw. CreatePath lays out corner points for the
 * chosen shape, and Rounded turns them into a GraphicsPath, replacing each inner corner with a
 * Bézier arc.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI;
using HarmonyLib;

namespace Bedrock.WireShape;

/// <summary>
/// Replaces the path the canvas draws for a wire with the shape chosen in
/// WireShapeConfig.ActiveWireType. Default leaves the host's own path.
/// </summary>
[HarmonyPatch(typeof(GH_Painter), nameof(GH_Painter.ConnectionPath))]
internal static class PainterPatch
{
    /// <summary>
    /// Returning false skips the original method and hands __result to the caller; returning true
    /// lets the host build its own path. __0 and __1 bind the first two arguments by position, and
    /// the direction arguments are not read.
    /// </summary>
    [HarmonyPrefix]
    private static bool Prefix(PointF __0, PointF __1, ref GraphicsPath __result)
    {
        if (WireShapeConfig.ActiveWireType == WireType.Default)
            return true;
        __result = CreatePath(WireShapeConfig.ActiveWireType, __0, __1);
        return false;
    }

    /// <summary>
    /// The path of a wire from a source grip to a target grip in the active shape.
    /// </summary>
    internal static GraphicsPath GetPath(PointF source, PointF target)
    {
        // For Default this calls ConnectionPath itself; while the patch is applied, that call goes
        // through Prefix, which returns true, so the host's path is built.
        var type = WireShapeConfig.ActiveWireType;
        return type == WireType.Default
            ? GH_Painter.ConnectionPath(source, target, GH_WireDirection.right, GH_WireDirection.left)
            : CreatePath(type, source, target);
    }

    /// <summary>
    /// Every shape leaves a heading right and enters b from the left, each along a horizontal stub
    /// as long as that shape's Extend setting.
    /// </summary>
    private static GraphicsPath CreatePath(WireType type, PointF a, PointF b)
    {
        float dy = b.Y - a.Y;
        float midX = (a.X + b.X) / 2f;
        switch (type)
        {
            case WireType.Line:
            {
                float ext = WireShapeConfig.LineExtend;
                return Rounded(new[] { a, new PointF(a.X + ext, a.Y), new PointF(b.X - ext, b.Y), b },
                    WireShapeConfig.LineRadius);
            }
            case WireType.Polyline:
            {
                float ext = WireShapeConfig.PolylineExtend;
                // Half the horizontal span of the sloped middle segment. With dy = 40 and
                // multiplier 1, run is 20, so the slope goes from midX-20 on a's row to midX+20 on
                // b's row.
                float run = Math.Abs(dy) * WireShapeConfig.PolylinePitchMultiplier / 2f;
                return Rounded(new[]
                {
                    a, new PointF(a.X + ext, a.Y), new PointF(midX - run, a.Y),
                    new PointF(midX + run, b.Y), new PointF(b.X - ext, b.Y), b,
                }, WireShapeConfig.PolylineRadius);
            }
            // Any type other than Default, Line and Polyline gets this shape, with a vertical jog
            // at midX.
            default:
            {
                float ext = WireShapeConfig.ElectricExtend;
                // The corner radius grows with the vertical gap, up to ElectricRadius1, and is
                // never below ElectricRadius2. With dy = 30, multiplier 1 and ElectricRadius1 10,
                // jog is min(10, 15) = 10.
                float jog = Math.Min(WireShapeConfig.ElectricRadius1, Math.Abs(dy) / 2f * WireShapeConfig.ElectricPitchMultiplier);
                return Rounded(new[]
                {
                    a, new PointF(a.X + ext, a.Y), new PointF(midX, a.Y),
                    new PointF(midX, b.Y), new PointF(b.X - ext, b.Y), b,
                }, Math.Max(jog, WireShapeConfig.ElectricRadius2));
            }
        }
    }

    /// <summary>
    /// A polyline whose inner corners are rounded, each by at most radius and at most half of
    /// its shorter neighbouring segment.
    /// </summary>
    private static GraphicsPath Rounded(IList<PointF> points, float radius)
    {
        var path = new GraphicsPath();
        var current = points[0];
        // Only the inner points become rounded corners; the first and last points are the wire's
        // ends.
        for (int i = 1; i < points.Count - 1; i++)
        {
            var corner = points[i];
            // Halving the shorter neighbouring segment keeps two arcs from overlapping on a shared
            // segment. With radius 10 and neighbouring segments of 6 and 30, r is 3.
            float r = Math.Min(radius, Math.Min(Distance(points[i - 1], corner), Distance(corner, points[i + 1])) / 2f);
            var before = Toward(corner, points[i - 1], r);
            var after = Toward(corner, points[i + 1], r);
            path.AddLine(current, before);
            // Both control points sit on the corner, so the curve starts and ends tangent to the
            // two segments it joins.
            path.AddBezier(before, corner, corner, after);
            current = after;
        }
        path.AddLine(current, points[points.Count - 1]);
        return path;
    }

    private static float Distance(PointF p, PointF q) => (float)Math.Sqrt((p.X - q.X) * (p.X - q.X) + (p.Y - q.Y) * (p.Y - q.Y));

    private static PointF Toward(PointF from, PointF to, float length)
    {
        float d = Distance(from, to);
        // When the two points coincide, from is returned instead of dividing by zero, which leaves
        // a zero-length line and arc.
        return d <= 0f ? from : new PointF(from.X + (to.X - from.X) * length / d, from.Y + (to.Y - from.Y) * length / d);
    }
}
