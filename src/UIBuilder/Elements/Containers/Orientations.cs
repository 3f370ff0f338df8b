/*
 * Axis enums for stacks and splits; note that their member orders differ.
 */
namespace Bedrock.UIBuilder.Elements.Containers
{
    public enum StackOrientation { Vertical, Horizontal }
    public enum SplitOrientation { Horizontal, Vertical }
}
