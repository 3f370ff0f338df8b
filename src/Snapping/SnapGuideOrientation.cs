/*
 * Two guide orientations, Horizontal as 0 and Vertical as 1.
 */
namespace Bedrock.Snapping
{
    public enum SnapGuideOrientation
    {
        Horizontal,
        Vertical
    }
}
