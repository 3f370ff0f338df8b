/*
 * Creates a fresh input parameter whose data type suits a given source. The choices are tried in
 * order. A null source, value lists, relays and cluster input hooks get a generic object param.
 * Next comes a new object of the source's own kind, if it lives in the standard Parameters
 * namespace. Next comes a standard param found by reflection that wraps the same goo type. The
 * generic object param is the last fallback. Reflection results are cached per goo type, including
 * misses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace Bedrock.Commands
{
    /// <summary>Resolves the best-matching input param for a given source param.</summary>
    internal static class ParamTypeHelper
    {
        /// <summary>
        /// Maps a goo type to its chosen param type, or to null when nothing matched, so the
        /// assembly scan runs at most once per goo type.
        /// </summary>
        private static readonly Dictionary<Type, Type?> _gooToParamCache = new();

        /// <summary>Creates an unregistered input param that matches the source’s Goo type.</summary>
        public static IGH_Param CreateMatchingParam(IGH_Param? source)
        {
            if (source == null) return new Param_GenericObject();

            if (source is Grasshopper.Kernel.Special.GH_ValueList
                || source is Grasshopper.Kernel.Special.GH_Relay
                || source is Grasshopper.Kernel.Special.GH_ClusterInputHook)
                return new Param_GenericObject();

            // EmitObject builds a new object of the source's registered kind. It is kept only if
            // it is a param from the kernel's Parameters namespace, so other param types fall
            // through to the goo lookup.
            if (Instances.ComponentServer.EmitObject(source.ComponentGuid) is IGH_Param p
                && p.GetType().Namespace == "Grasshopper.Kernel.Parameters")
                return p;

            var gooType = GetGooType(source);
            if (gooType != null)
            {
                var match = FindParamByGooType(gooType);
                if (match != null) return match;
            }

            return new Param_GenericObject();
        }

        private static Type? GetGooType(IGH_Param param)
        {
            // Walks up the base types and returns the first single-argument generic argument that
            // is a goo type. For example, a class deriving from GH_PersistentParam<GH_Number>
            // yields GH_Number.
            for (var t = param.GetType(); t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericArguments().Length == 1)
                {
                    var arg = t.GetGenericArguments()[0];
                    if (typeof(Grasshopper.Kernel.Types.IGH_Goo).IsAssignableFrom(arg))
                        return arg;
                }
            }
            return null;
        }

        private static IGH_Param? FindParamByGooType(Type gooType)
        {
            if (_gooToParamCache.TryGetValue(gooType, out var cached))
                return cached != null ? (IGH_Param)Activator.CreateInstance(cached)! : null;

            var candidates = new List<Type>();
            // Candidates must be public, concrete classes in Grasshopper's own assembly and
            // Parameters namespace, implement IGH_Param and have a parameterless constructor.
            foreach (var t in typeof(GH_Document).Assembly.GetExportedTypes())
            {
                if (t.Namespace != "Grasshopper.Kernel.Parameters") continue;
                if (t.IsAbstract || !t.IsClass) continue;
                if (!typeof(IGH_Param).IsAssignableFrom(t)) continue;
                if (t.GetConstructor(Type.EmptyTypes) == null) continue;
                if (WrapsGooType(t, gooType))
                    candidates.Add(t);
            }

            if (candidates.Count == 0)
            {
                _gooToParamCache[gooType] = null;
                return null;
            }

            // When several candidates wrap the same goo type, the shortest class name wins. Ties
            // keep scan order because OrderBy is stable.
            var best = candidates.OrderBy(t => t.Name.Length).First();
            _gooToParamCache[gooType] = best;
            return (IGH_Param)Activator.CreateInstance(best)!;
        }

        private static bool WrapsGooType(Type paramType, Type gooType)
        {
            // Uses the same first-goo-argument rule as GetGooType but requires exact type
            // equality, so a param wrapping a derived goo type does not match.
            for (var t = paramType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericArguments().Length == 1)
                {
                    var arg = t.GetGenericArguments()[0];
                    if (typeof(Grasshopper.Kernel.Types.IGH_Goo).IsAssignableFrom(arg))
                        return arg == gooType;
                }
            }
            return false;
        }
    }
}
