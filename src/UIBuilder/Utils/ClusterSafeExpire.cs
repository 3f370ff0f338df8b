using Grasshopper.Kernel;

namespace Bedrock.UIBuilder.Utils;

/// <summary>
/// Expires a component from outside a solution (e.g. an Eto event) by scheduling it, so that a
/// solution already running is not re-entered.
/// </summary>
public static class ClusterSafeExpire
{
    public static void Expire(GH_Component component)
    {
        var doc = component.OnPingDocument();
        doc?.ScheduleSolution(1, d => component.ExpireSolution(false));
    }
}
