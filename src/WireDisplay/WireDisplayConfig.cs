/*
 * Reads and writes the wire display on/off flag and two distance thresholds in Grasshopper's
 * shared settings under keys starting with "Bedrock.WireDisplay.". Each getter reads the store
 * again on every call and falls back to off, 500 or 1000 when the key is unset.
 */
using Grasshopper;

namespace Bedrock.WireDisplay;

public static class WireDisplayConfig
{
    private const string Prefix = "Bedrock.WireDisplay.";

    public static bool Enabled
    {
        get => Instances.Settings.GetValue(Prefix + "Enabled", false);
        set => Instances.Settings.SetValue(Prefix + "Enabled", value);
    }

    public static double FaintThreshold
    {
        get => Instances.Settings.GetValue(Prefix + "FaintThreshold", 500.0);
        set => Instances.Settings.SetValue(Prefix + "FaintThreshold", value);
    }

    public static double HiddenThreshold
    {
        get => Instances.Settings.GetValue(Prefix + "HiddenThreshold", 1000.0);
        set => Instances.Settings.SetValue(Prefix + "HiddenThreshold", value);
    }
}
