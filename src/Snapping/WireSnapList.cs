/*
 * For each wire grip of the moving object, stores the grips at the other ends of its wires.
 * FindGuides checks which of them the grip would line up with horizontally after a move and adds
 * each match to the caller's results, keyed by gap divided by threshold.
 */
using System.Drawing;

namespace Bedrock.Snapping;

public class WireSnapList
{
    public Dictionary<WireSnapGuide, List<WireSnapGuide>> Guides { get; set; }

    public WireSnapList()
    {
            Guides = new Dictionary<WireSnapGuide, List<WireSnapGuide>>();
    }

    public void AddWireSnap(PointF anchorGrip, IEnumerable<PointF> guideGrips, int distance, Pen pen, bool inputWire)
    {
        // The anchor has no threshold or pen; FindGuides reads both from each guide.
        var anchor = new WireSnapGuide
        {
            Orientation = SnapGuideOrientation.Horizontal,
            Y = anchorGrip.Y,
            X = anchorGrip.X,
        };

        var guides = new List<WireSnapGuide>();
        
        Guides.Add(anchor, guides);

        foreach (var grip in guideGrips)
        {
            guides.Add(new WireSnapGuide
            {
                Orientation = SnapGuideOrientation.Horizontal,
                Y = grip.Y,
                X = grip.X,
                InputWire = inputWire,
                ThresholdDistance = distance,
                LinePen = pen
            });
        }
    }

    public void FindGuides(float zoomFactor, PointF delta, ref SortedList<float, KeyValuePair<SnapGuide, SnapGuide>> results)
    {
        foreach (var anchorData in Guides)
        {
            var anchor = anchorData.Key;

            foreach (var guide in anchorData.Value)
            {
                float distance = Math.Abs(anchor.Y + delta.Y - guide.Y);
                // An input wire's anchor must end up right of its guide, and an output wire's
                // anchor left of it, so a grip snaps only in its wire's direction.
                bool ourInput = anchor.X + delta.X > guide.X;

                if (distance <= guide.ThresholdDistance / zoomFactor && guide.InputWire == ourInput)
                    results.Add(distance / guide.ThresholdDistance, new KeyValuePair<SnapGuide, SnapGuide>(anchor, guide));
            }
        }
    }
}
