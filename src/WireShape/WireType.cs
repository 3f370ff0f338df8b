/*
 * Four wire types, numbered 0 to 3, with Default first.
 */
namespace Bedrock.WireShape
{
    public enum WireType
    {
        Default,
        Line,
        Polyline,
        Electric
    }
}
