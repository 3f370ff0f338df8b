namespace Bedrock.UIBuilder.Elements.Visuals;

/// <summary>
/// Horizontal progress bar: a filled track with an optional label.
/// </summary>
public class ProgressBarElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Display-only. Value is a fraction: 0.25 fills a quarter of the track.
    /// </summary>
    public override bool IsInteractive => false;

    /// <summary>Progress value (0–1).</summary>
    public double Value { get; set; }

    /// <summary>Optional label text drawn over or beside the bar.</summary>
    public string Label { get; set; } = string.Empty;
}
