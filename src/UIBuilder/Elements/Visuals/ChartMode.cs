
/*
 * Layouts a chart can use: column, bar or stacked.
 */
namespace Bedrock.UIBuilder.Elements.Visuals
{
    public enum ChartMode { Column, Bar, Stacked }
}
