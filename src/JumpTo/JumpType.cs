/*
 * Three jump kinds as a plain enum, numbered 0 to 2 in order.
 */
namespace Bedrock.JumpTo
{
    internal enum JumpType
    {
        WholeScreen,
        TwoObjects,
        DirectMove,
    }
}
