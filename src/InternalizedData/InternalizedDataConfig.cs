/*
 * Stores the on/off setting for the internalized-data indicator in Grasshopper's settings,
 * defaulting to enabled.
 */
namespace Bedrock.InternalizedData;

public static class InternalizedDataConfig
{
  private const string Prefix = "Bedrock.InternalizedData.";

  public static bool Enabled
  {
    get => Grasshopper.Instances.Settings.GetValue(Prefix + "Enabled", true);
    set => Grasshopper.Instances.Settings.SetValue(Prefix + "Enabled", value);
  }
}
