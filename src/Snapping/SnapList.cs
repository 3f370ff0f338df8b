/*
 * Holds snap targets for a drag in canvas space in four sorted lists. Anchors are the edges or
 * pivot of the moving object, and guides are the same for other objects. Anchors and guides are
 * added from bounds or pivots. The Find methods then pair each anchor with each guide inside a
 * search window and add the matches to a shared results list keyed by normalized distance, so the
 * smallest key is the closest snap. AnchorGuideDistance gives the signed offset a caller uses to
 * move an anchor onto its guide.
 */
using System.Drawing;

namespace Bedrock.Snapping;

public class SnapList
{
    public SortedList<FloatRange, SnapGuide> HorizontalAnchors { get; set; }
    public SortedList<FloatRange, SnapGuide> VerticalAnchors { get; set; }
    public SortedList<FloatRange, SnapGuide> HorizontalGuides { get; set; }
    public SortedList<FloatRange, SnapGuide> VerticalGuides { get; set; }

    public SnapList()
    {
        // All four lists share one comparer, and it must accept keys that compare equal.
        // AddFromBounds adds two entries under the same range, and SortedList.Add throws on an
        // equal key.
        var comparer = new DuplicateKeyComparer<FloatRange>();

        HorizontalAnchors = new SortedList<FloatRange, SnapGuide>(comparer);
        VerticalAnchors = new SortedList<FloatRange, SnapGuide>(comparer);
        HorizontalGuides = new SortedList<FloatRange, SnapGuide>(comparer);
        VerticalGuides = new SortedList<FloatRange, SnapGuide>(comparer);
    }

    public void AddAnchorsFromBounds(RectangleF bounds, int distance, Pen pen)
        => AddFromBounds(bounds, distance, pen, HorizontalAnchors, VerticalAnchors);

    public void AddGuidesFromBounds(RectangleF bounds, int distance, Pen pen)
        => AddFromBounds(bounds, distance, pen, HorizontalGuides, VerticalGuides);

    /// <summary>
    /// Pivot anchors get empty bounds, so their key range is 0 to 0 and their line length is zero.
    /// </summary>
    public void AddPivotAnchors(PointF pivot, int distance, Pen pen)
        => AddPivot(pivot, RectangleF.Empty, distance, pen, HorizontalAnchors, VerticalAnchors);

    public void AddPivotGuides(PointF pivot, RectangleF bounds, int distance, Pen pen)
        => AddPivot(pivot, bounds, distance, pen, HorizontalGuides, VerticalGuides);

    /// <summary>
    /// Adds one horizontal line through the pivot's Y that spans the bounds' width, and one
    /// vertical line through its X that spans the height. Each is keyed by the span it covers.
    /// </summary>
    private void AddPivot(PointF pivot, RectangleF bounds, int distance, Pen pen, SortedList<FloatRange, SnapGuide> targetH, SortedList<FloatRange, SnapGuide> targetV)
    {
        targetH.Add(new FloatRange(bounds.Left, bounds.Right), new SnapGuide
        {
            Orientation = SnapGuideOrientation.Horizontal,
            Y = pivot.Y,
            X = bounds.Left,
            Length = bounds.Width,
            ThresholdDistance = distance,
            LinePen = pen,
        });

        targetV.Add(new FloatRange(bounds.Top, bounds.Bottom), new SnapGuide
        {
            Orientation = SnapGuideOrientation.Vertical,
            X = pivot.X,
            Y = bounds.Top,
            Length = bounds.Height,
            ThresholdDistance = distance,
            LinePen = pen
        });
    }

    /// <summary>
    /// The top and bottom edges go to the horizontal list and the left and right edges to the
    /// vertical list. Both edges of a pair share one key, which is the bounds' span along that
    /// axis.
    /// </summary>
    private void AddFromBounds(RectangleF bounds, int distance, Pen pen, SortedList<FloatRange, SnapGuide> targetH, SortedList<FloatRange, SnapGuide> targetV)
    {
        targetH.Add(new FloatRange(bounds.Left, bounds.Right), new SnapGuide
        {
            Orientation = SnapGuideOrientation.Horizontal,
            Y = bounds.Top,
            X = bounds.Left,
            Length = bounds.Width,
            ThresholdDistance = distance,
            LinePen = pen
        });

        targetH.Add(new FloatRange(bounds.Left, bounds.Right), new SnapGuide
        {
            Orientation = SnapGuideOrientation.Horizontal,
            Y = bounds.Bottom,
            X = bounds.Left,
            Length = bounds.Width,
            ThresholdDistance = distance,
            LinePen = pen
        });
            
        targetV.Add(new FloatRange(bounds.Top, bounds.Bottom), new SnapGuide
        {
            Orientation = SnapGuideOrientation.Vertical,
            X = bounds.Left,
            Y = bounds.Top,
            Length = bounds.Height,
            ThresholdDistance = distance,
            LinePen = pen
        });

        targetV.Add(new FloatRange(bounds.Top, bounds.Bottom), new SnapGuide
        {
            Orientation = SnapGuideOrientation.Vertical,
            X = bounds.Right,
            Y = bounds.Top,
            Length = bounds.Height,
            ThresholdDistance = distance,
            LinePen = pen
        });
    }
        
    /// <summary>
    /// Horizontal guides are keyed by their X span. Only guides whose span overlaps the window
    /// around the cursor, clipped to the visible canvas, are tested. Each anchor and guide pair
    /// that is close enough adds one entry to results.
    /// </summary>
    public void FindHorizontalGuides(PointF canvasLocation, RectangleF visibleCanvas, float zoomFactor, float snapRadius, PointF delta, ref SortedList<float, KeyValuePair<SnapGuide, SnapGuide>> results, bool copyMode = false)
    {
        float left = Math.Max(canvasLocation.X - snapRadius, visibleCanvas.Left);
        float right = Math.Min(canvasLocation.X + snapRadius, visibleCanvas.Right);

        foreach (var kvp in HorizontalGuides)
        {
            // The break below assumes the list is ordered by Start: once a span starts at or past
            // the right edge, no later span can overlap.
            if (kvp.Key.End <= left)
                continue;
            if (kvp.Key.Start >= right)
                break;

            var guide = kvp.Value;

            foreach (var hAnchor in HorizontalAnchors)
            {
                // delta is the pending move, so this is the gap left after the anchor moves by it.
                float distance = Math.Abs(hAnchor.Value.Y + delta.Y - guide.Y);

                // The threshold is in screen pixels, so at zoom 2 a threshold of 10 allows 5
                // canvas units. The key is the gap divided by the threshold: a gap of 3 with
                // threshold 10 gives 0.3. Matches from lists with different thresholds therefore
                // rank together.
                if (distance <= guide.ThresholdDistance / zoomFactor)
                    results.Add(distance / guide.ThresholdDistance, new KeyValuePair<SnapGuide, SnapGuide>(hAnchor.Value, guide));
            }
        }

        if (!copyMode)
            return;

        // In copy mode each anchor is also paired with itself and matches when the move itself is
        // small. This lets a copy snap back onto the original's row.
        foreach (var hAnchor in HorizontalAnchors)
        {
            float distance = Math.Abs(delta.Y);

            if (distance <= hAnchor.Value.ThresholdDistance / zoomFactor)
                results.Add(distance / hAnchor.Value.ThresholdDistance, new KeyValuePair<SnapGuide, SnapGuide>(hAnchor.Value, hAnchor.Value));
        }
    }

    public void FindVerticalGuides(PointF canvasLocation, RectangleF visibleCanvas, float zoomFactor, float snapRadius, PointF delta, ref SortedList<float, KeyValuePair<SnapGuide, SnapGuide>> results, bool copyMode = false)
    {
        // Works like FindHorizontalGuides with the axes swapped: vertical guides are keyed by
        // their Y span and matched on X.
        float top = Math.Max(canvasLocation.Y - snapRadius, visibleCanvas.Top);
        float bottom = Math.Min(canvasLocation.Y + snapRadius, visibleCanvas.Bottom);
            
        foreach (var kvp in VerticalGuides)
        {
            if (kvp.Key.End <= top)
                continue;
            if (kvp.Key.Start >= bottom)
                break;

            var guide = kvp.Value;

            foreach (var vAnchor in VerticalAnchors)
            {
                float distance = Math.Abs(vAnchor.Value.X + delta.X - guide.X);

                if (distance <= guide.ThresholdDistance / zoomFactor)
                    results.Add(distance / guide.ThresholdDistance, new KeyValuePair<SnapGuide, SnapGuide>(vAnchor.Value, guide));
            }
        }

        if (!copyMode)
            return;

        foreach (var vAnchor in VerticalAnchors)
        {
            float distance = Math.Abs(delta.X);

            if (distance <= vAnchor.Value.ThresholdDistance / zoomFactor)
                results.Add(distance / vAnchor.Value.ThresholdDistance, new KeyValuePair<SnapGuide, SnapGuide>(vAnchor.Value, vAnchor.Value));
        }
    }

    /// <summary>
    /// Returns the signed offset from guide to anchor along the axis both share, and the caller
    /// moves by guide minus anchor. Pairs of different orientation return positive infinity, so
    /// they never equal a real offset.
    /// </summary>
    public static float AnchorGuideDistance(SnapGuide anchor, SnapGuide guide)
    {
        if (anchor.Orientation != guide.Orientation)
            return float.PositiveInfinity;

        if (guide.Orientation != SnapGuideOrientation.Horizontal)
            return anchor.X - guide.X;

        return anchor.Y - guide.Y;
    }
}
