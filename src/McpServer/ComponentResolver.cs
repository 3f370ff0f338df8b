using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Resolve Grasshopper components by name against the
    /// <see cref="GH_ComponentServer"/> registry. Used by the MCP tools
    /// (<c>find_component_type</c>, <c>edit_graph</c>, <c>edit_cluster</c>) so Claude can
    /// add components to the canvas without hard-coded GUID tables.
    /// </summary>
    internal static class ComponentResolver
    {
        internal struct Match
        {
            public IGH_ObjectProxy Proxy;
            public int             Score;
        }

        /// <summary>
        /// Fuzzy-search the component registry by name and/or category.
        /// Relevance score: exact=100, contains=65+, fuzzy=30+.
        /// Returns up to <paramref name="maxResults"/> ranked matches.
        /// </summary>
        internal static List<Match> Search(string query, string category = null, int maxResults = 10)
        {
            var server = Instances.ComponentServer;
            // An empty list, rather than an error, when the registry is not available yet.
            if (server is null) return [];

            var proxies = server.ObjectProxies;
            if (proxies is null) return [];

            var results  = new List<Match>();
            // query must not be null.
            var qLower   = query.ToLowerInvariant();
            // Lets "numberslider" match "Number Slider" at score 90.
            var qStripped = query.Replace(" ", "").ToLowerInvariant();

            foreach (var proxy in proxies)
            {
                if (proxy?.Desc is null) continue;

                // Only compiled objects and user objects are considered
                if (proxy.Kind != GH_ObjectType.CompiledObject &&
                    proxy.Kind != GH_ObjectType.UserObject)
                    continue;

                // A null or empty category searches all categories. Otherwise the category must
                // match in full, ignoring case.
                if (!string.IsNullOrEmpty(category) &&
                    !string.Equals(proxy.Desc.Category, category, StringComparison.OrdinalIgnoreCase))
                    continue;

                var score = ScoreProxy(proxy, qLower, qStripped);
                if (score > 0)
                    results.Add(new Match { Proxy = proxy, Score = score });
            }

            // Ties go to the shorter name. Example: for "curve", two names that both contain it
            // score 70 each, and the shorter one ranks first.
            return results
                .OrderByDescending(m => m.Score)
                .ThenBy(m => m.Proxy.Desc.Name.Length)
                .Take(maxResults)
                .ToList();
        }

        /// <summary>
        /// Returns the single best matching proxy for a component name,
        /// or null if nothing reaches the minimum confidence threshold.
        /// </summary>
        internal static (IGH_ObjectProxy Proxy, List<Match> Candidates) ResolveByName(string name)
        {
            // Only the top five are returned as candidates.
            var candidates = Search(name, maxResults: 5);
            if (candidates.Count == 0) return (null, candidates);

            var best = candidates[0];
            // Require a decent score to avoid adding the wrong component silently
            return best.Score >= 85
                ? (best.Proxy, candidates)
                : (null, candidates);   // ambiguous — candidates returned for the caller to report
        }

        // ── Private ──────────────────────────────────────────────────────────────

        private static int ScoreProxy(IGH_ObjectProxy proxy, string queryLower, string queryStripped)
        {
            // A null name becomes empty. An empty name is contained in every query, which is why
            // the reverse-containment check needs more than two characters.
            var name = proxy.Desc.Name ?? "";
            var nick = proxy.Desc.NickName ?? "";
            var nameLower    = name.ToLowerInvariant();
            var nickLower    = nick.ToLowerInvariant();

            // Exact match (case-insensitive)
            if (string.Equals(nameLower, queryLower, StringComparison.Ordinal))     return 100;
            // The checks run from highest score to lowest, and the first one that matches decides
            // the score.
            if (string.Equals(nickLower, queryLower, StringComparison.Ordinal))     return 95;

            // Stripped exact (spaces ignored)
            var nameStripped = name.Replace(" ", "").ToLowerInvariant();
            var nickStripped = nick.Replace(" ", "").ToLowerInvariant();
            if (nameStripped == queryStripped)  return 90;
            if (nickStripped == queryStripped)  return 85;

            // Contains
            if (nameLower.Contains(queryLower))  return 70;
            if (nickLower.Contains(queryLower))  return 65;

            // Name is contained in the query
            if (queryLower.Contains(nameLower) && nameLower.Length > 2) return 50;

            // Multi-token fuzzy: count query words that overlap a word of the name
            var queryParts = queryLower.Split([' '], StringSplitOptions.RemoveEmptyEntries);
            var nameParts  = nameLower.Split([' '],  StringSplitOptions.RemoveEmptyEntries);
            // A part counts if either string contains the other, so a one-letter query word
            // matches any name part containing that letter.
            int matchingParts = queryParts.Count(qp =>
                nameParts.Any(np => np.Contains(qp) || qp.Contains(np)));
            // The result runs from 30 up to 50 when every query word overlaps. Example: 2 of 3
            // words gives 30 + 40/3 = 43. The length test avoids dividing by zero.
            if (matchingParts > 0 && queryParts.Length > 0)
                return 30 + (matchingParts * 20 / queryParts.Length);

            return 0;
        }
    }
}
