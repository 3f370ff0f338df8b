/*
 * Non-interactive image element holding a file path, empty by default, and a bitmap.
 */
using System.Drawing;

namespace Bedrock.UIBuilder.Elements.Visuals;

public class ImageElement : ElementBase
{
    public string FilePath { get; set; } = "";
    public Bitmap Bitmap { get; set; }
    public override bool IsInteractive => false;
}
