namespace Bedrock.UIBuilder.Elements.Inputs
{
    public enum SliderOrientation { Horizontal, Vertical }

    /// <summary>
    /// When an edited value is committed.
    /// </summary>
    public enum CommitMode { Live, OnReturn }
}
