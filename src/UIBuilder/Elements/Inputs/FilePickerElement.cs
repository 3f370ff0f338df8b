namespace Bedrock.UIBuilder.Elements.Inputs;

/// <summary>
/// File / folder browse element. Output: file path string.
/// Clicking the element opens the native file or folder dialog on the live UI thread.
/// </summary>
public class FilePickerElement : ElementBase
{
    #nullable disable
    /// <summary>
    /// Interactive: clicking opens a dialog on the UI thread. An empty Filter switches to a folder
    /// dialog, so Value then holds a folder path.
    /// </summary>
    public override bool IsInteractive => true;

    /// <summary>
    /// Filter spec for the dialog, e.g. <c>"Text files|*.txt|All files|*.*"</c>.
    /// Empty means folder-only dialog.
    /// </summary>
    public string Filter { get; set; } = string.Empty;

    /// <summary>Initial directory for the dialog. Empty means current working directory.</summary>
    public string InitialDirectory { get; set; } = string.Empty;

    /// <summary>Currently selected file path or folder path. Mutated live.</summary>
    public string Value { get; set; } = string.Empty;
}
