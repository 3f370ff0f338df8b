/*
 * Keeps the chosen wire type and the geometry values for each wire shape in Grasshopper settings
 * under keys starting with "Bedrock.WireShape.". The type is stored as an int and cast back to the
 * enum. Each float is written as a double and narrowed back to float on read. Every getter reads
 * the store again, so changes take effect on the next access without any caching.
 */
using Grasshopper;
using Grasshopper.Kernel;

namespace Bedrock.WireShape;

public static class WireShapeConfig
{
    private const string Prefix = "Bedrock.WireShape.";

    /// <summary>
    /// The stored int is cast without a range check, so a number with no matching WireType member
    /// comes back as an unnamed enum value. An unset key gives the member with value 0.
    /// </summary>
    public static WireType ActiveWireType
    {
        get => (WireType)Instances.Settings.GetValue(Prefix + "WireType", 0);
        set => Instances.Settings.SetValue(Prefix + "WireType", (int)value);
    }

    public static float LineExtend
    {
        // The double default selects the double overload of GetValue. The setter widens to double
        // so that reads and writes use the same stored type.
        get => (float)Instances.Settings.GetValue(Prefix + "LineExtend", 3.0);
        set => Instances.Settings.SetValue(Prefix + "LineExtend", (double)value);
    }
    public static float LineRadius
    {
        get => (float)Instances.Settings.GetValue(Prefix + "LineRadius", 8.0);
        set => Instances.Settings.SetValue(Prefix + "LineRadius", (double)value);
    }

    /// <summary>
    /// The polyline shape has its own extend and radius values, separate from the line shape's
    /// values and with different defaults.
    /// </summary>
    public static float PolylineExtend
    {
        get => (float)Instances.Settings.GetValue(Prefix + "PolylineExtend", 3.0);
        set => Instances.Settings.SetValue(Prefix + "PolylineExtend", (double)value);
    }
    public static float PolylineRadius
    {
        get => (float)Instances.Settings.GetValue(Prefix + "PolylineRadius", 12.0);
        set => Instances.Settings.SetValue(Prefix + "PolylineRadius", (double)value);
    }
    public static float PolylinePitchMultiplier
    {
        get => (float)Instances.Settings.GetValue(Prefix + "PolylinePitchMultiplier", 0.3);
        set => Instances.Settings.SetValue(Prefix + "PolylinePitchMultiplier", (double)value);
    }

    public static float ElectricExtend
    {
        get => (float)Instances.Settings.GetValue(Prefix + "ElectricExtend", 5.0);
        set => Instances.Settings.SetValue(Prefix + "ElectricExtend", (double)value);
    }
    /// <summary>
    /// The electric shape has two separate radius settings, with defaults of 100 and 12.
    /// </summary>
    public static float ElectricRadius1
    {
        get => (float)Instances.Settings.GetValue(Prefix + "ElectricRadius1", 100.0);
        set => Instances.Settings.SetValue(Prefix + "ElectricRadius1", (double)value);
    }
    public static float ElectricRadius2
    {
        get => (float)Instances.Settings.GetValue(Prefix + "ElectricRadius2", 12.0);
        set => Instances.Settings.SetValue(Prefix + "ElectricRadius2", (double)value);
    }
    public static float ElectricPitchMultiplier
    {
        get => (float)Instances.Settings.GetValue(Prefix + "ElectricPitchMultiplier", 1.0);
        set => Instances.Settings.SetValue(Prefix + "ElectricPitchMultiplier", (double)value);
    }
}
