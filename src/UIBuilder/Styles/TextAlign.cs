/*
 * Text alignment choices: left, center or right.
 */
namespace Bedrock.UIBuilder.Styles
{
    public enum TextAlign { Left, Center, Right }
}
