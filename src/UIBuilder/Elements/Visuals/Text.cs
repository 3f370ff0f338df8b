/*
 * Enums choosing text direction and whether text is spread evenly or packed.
 */
using System.Drawing.Text;
using Rhino;
using Rhino.Geometry;
using Bedrock.UIBuilder.Styles;

namespace Bedrock.UIBuilder.Elements.Visuals
{
    public enum TextDirection { LTR, TTB }
    public enum TextDistribution { Even, Packed }
}
