using System;
using System.IO;
using System.Reflection;

namespace Bedrock.WireShape;

/// <summary>
/// Resolves 0Harmony from explicit path since Grasshopper's default assembly loader
/// can't find it in the Yak subfolder.
/// </summary>
internal static class WireShapeResolver
{
    /// <summary>
    /// Must run before any method referencing HarmonyLib is compiled, or that load fails before
    /// this handler exists.
    /// </summary>
    internal static void Register()
    {
        AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
    }

    private static Assembly? OnAssemblyResolve(object? sender, ResolveEventArgs args)
    {
        var name = new AssemblyName(args.Name).Name;
        // Null for every other assembly lets the runtime keep its normal search.
        if (!name.Equals("0Harmony", StringComparison.OrdinalIgnoreCase))
            return null;

        var dir = Path.GetDirectoryName(typeof(WireShapeResolver).Assembly.Location)!;
        var dll = Path.Combine(dir, name + ".dll");
        // A missing file returns null, so the load fails as usual.
        return File.Exists(dll) ? Assembly.LoadFrom(dll) : null;
    }
}
