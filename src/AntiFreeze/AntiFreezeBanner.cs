/*
 * Shows a canvas warning that a solution was aborted, quoting the current timeout setting.
 */
namespace Bedrock.AntiFreeze
{
    internal static class AntiFreezeBanner
    {
        public static void Show()
        {
            CanvasBanner.ShowWarning(
                $"⚠  AntiFreeze: solution aborted after {AntiFreezeConfig.TimeoutSeconds}s timeout");
        }
    }
}
