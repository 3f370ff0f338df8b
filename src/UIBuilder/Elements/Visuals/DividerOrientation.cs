/*
 * Whether a divider runs horizontally or vertically.
 */
namespace Bedrock.UIBuilder.Elements.Visuals
{
    public enum DividerOrientation { Horizontal, Vertical }
}
