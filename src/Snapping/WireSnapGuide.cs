/*
 * A snap guide that also records whether it belongs to an input wire.
 */
namespace Bedrock.Snapping;

public class WireSnapGuide : SnapGuide
{
    public bool InputWire { get; set; }
}
