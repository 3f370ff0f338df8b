/*
 * Assigns a default key chord to each named editor command. Each string constant is both the
 * command's name and its key in Shortcuts, and each chord is built by OR-ing modifier flags with a
 * single key code. Nothing here handles key presses; the table is only read and written by other
 * code.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Bedrock;

public static class ShortcutRegistry
{
    /// <summary>
    /// Each constant's value is the same text as its name, so the command can be identified by that
    /// string wherever the dictionary is looked up.
    /// </summary>
    public const string AddParamLeft = "AddParamLeft";
    public const string AddParamRight = "AddParamRight";
    public const string DuplicateComponent = "DuplicateComponent";
    public const string RenameFromSource = "RenameFromSource";
    public const string RenameFromRecipient = "RenameFromRecipient";
    public const string ReplaceRelayWithParam = "ReplaceRelayWithParam";
    public const string RemoveParam = "RemoveParam";
    public const string LayoutSelection = "LayoutSelection";
    public const string MergeInputs = "MergeInputs";

    /// <summary>
    /// These five names line up in order with the top-row digit keys D1 to D5 under Alt in the
    /// table below.
    /// </summary>
    public const string QuickGroup1 = "QuickGroup1";
    public const string QuickGroup2 = "QuickGroup2";
    public const string QuickGroup3 = "QuickGroup3";
    public const string QuickGroup4 = "QuickGroup4";
    public const string QuickGroup5 = "QuickGroup5";

    public const string ToggleWireDisplay = "ToggleWireDisplay";
    public const string CycleDataMapping = "CycleDataMapping";

    /// <summary>
    /// The field is readonly, but the dictionary itself is not, so entries can still be added or
    /// rebound while the program runs. As written, no two entries share a chord. Alt+R and
    /// Alt+Shift+R stay distinct because Shift is part of the flag value.
    /// </summary>
    public static readonly Dictionary<string, Keys> Shortcuts = new()
    {
        [AddParamLeft] = Keys.Control | Keys.Alt | Keys.Left,
        [AddParamRight] = Keys.Control | Keys.Alt | Keys.Right,
        [DuplicateComponent] = Keys.Alt | Keys.D,
        [RenameFromSource] = Keys.Alt | Keys.S,
        [RenameFromRecipient] = Keys.Alt | Keys.R,
        [ReplaceRelayWithParam] = Keys.Alt | Keys.Shift | Keys.R,
        [RemoveParam] = Keys.Control | Keys.Alt | Keys.Down,
        [LayoutSelection] = Keys.Control | Keys.Alt | Keys.L,
        [MergeInputs] = Keys.Control | Keys.Alt | Keys.X,
        [QuickGroup1] = Keys.Alt | Keys.D1,
        [QuickGroup2] = Keys.Alt | Keys.D2,
        [QuickGroup3] = Keys.Alt | Keys.D3,
        [QuickGroup4] = Keys.Alt | Keys.D4,
        [QuickGroup5] = Keys.Alt | Keys.D5,
        [ToggleWireDisplay] = Keys.Alt | Keys.W,
        [CycleDataMapping] = Keys.Control | Keys.Alt | Keys.F,
    };
}
