using System;
using System.Runtime.CompilerServices;
using HarmonyLib;

namespace Bedrock.WireShape;

/// <summary>
/// Harmony is applied from a separate method to avoid loading 0Harmony
/// before AssemblyResolve can handle it.
/// </summary>
internal static class WireShapeLoader
{
    /// <summary>
    /// NoInlining keeps this body, and its reference to 0Harmony, out of the caller, so Harmony
    /// loads only when this runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool ApplyPatches()
    {
        try
        {
            var harmony = new Harmony("bedrock.grasshopper");
            harmony.PatchAll(typeof(WireShapeLoader).Assembly);
            return true;
        }
        catch (Exception ex)
        {
            // Logged, not rethrown, so the add-on keeps loading even if patching fails.
            BedrockLog.Error("Wire shape init failed", ex);
            return false;
        }
    }
}
