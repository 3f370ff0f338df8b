/*
 * Adds wires between Grasshopper parameters on the active canvas document, taking a batch of
 * requests in one call. Execute parses both GUIDs of each request, finds the two objects and
 * resolves the output side and input side through ResolveParam. It then adds non-blocking type
 * warnings, skips wires that already exist, and wires the pair while logging the target's earlier
 * wires into one shared undo record. ResolveParam tries an index, then an exact name or nickname,
 * then a fuzzy score, then the first parameter. DisconnectParametersTool reuses the two internal
 * resolve methods. A failing request only adds an error and the batch goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.McpServer.Tools;

internal class ConnectParametersTool : McpToolBase<ConnectionsInput>
{
    public override string Name => "connect_parameters";
    public override string Description =>
        "Creates wire connections between components. **Batch all wires in one call.** " +
        "Specify components by instanceGuid and parameters by name (preferred) or index. " +
        "Uses fuzzy param matching — exact name, prefix, contains, or Levenshtein. " +
        "Example: {\"connections\":[{\"fromComponentId\":\"<guid>\",\"fromParam\":\"Result\",\"toComponentId\":\"<guid>\",\"toParam\":\"Radius\"},{\"fromComponentId\":\"<guid>\",\"fromParam\":\"Circle\",\"toComponentId\":\"<guid>\",\"toParam\":\"Base\"}]}";

    public override McpInputSchema InputSchema => new McpInputSchema
    {
        Properties = new Dictionary<string, McpPropertySchema>
        {
            ["connections"] = new() { Type = "array", Description = "Array of connections to create. Each: { fromComponentId: string (instanceGuid), fromParam: string (name or index), toComponentId: string (instanceGuid), toParam: string (name or index) }.", Items = new() { Type = "object" } },
        },
        Required = new List<string> { "connections" },
    };

    protected override McpToolCallResult Execute(ConnectionsInput input)
    {
        // A null or empty list is rejected before the document is looked up, so nothing is
        // touched.
        if (input.Connections == null || input.Connections.Count == 0)
            return McpToolHelper.Error("Missing 'connections' parameter");

        var doc = Instances.ActiveCanvas?.Document;
        if (doc == null)
            return McpToolHelper.Error("No active Grasshopper document");

        var connected = 0;
        var errors = new List<string>();
        var warnings = new List<string>();
        // One record for the whole batch, holding each target param's wires from before its new
        // wire; it is recorded only when something connected.
        var undo = new GH_UndoRecord("MCP: Connect Parameters");

        // Each request is handled on its own: a failure appends one error and `continue`s, and
        // requests before it stay wired.
        foreach (var conn in input.Connections)
        {
            try
            {
                // A missing or malformed id becomes Guid.Empty, which the next check turns into an
                // error rather than a failed lookup.
                var fromGuid = Guid.TryParse(conn.FromComponentId, out var fg) ? fg : Guid.Empty;
                var toGuid = Guid.TryParse(conn.ToComponentId, out var tg) ? tg : Guid.Empty;

                if (fromGuid == Guid.Empty || toGuid == Guid.Empty)
                {
                    errors.Add("Invalid fromComponentId or toComponentId GUID");
                    continue;
                }

                var fromObj = doc.FindObject(fromGuid, true);
                var toObj = doc.FindObject(toGuid, true);

                if (fromObj == null || toObj == null)
                {
                    // Only one id is named: the from id whenever the source is missing, even if
                    // the target is missing too.
                    errors.Add($"Component not found: {(fromObj == null ? fromGuid : toGuid)}");
                    continue;
                }

                var sourceResult = ResolveOutputParam(fromObj, conn.FromParam);
                var targetResult = ResolveInputParam(toObj, conn.ToParam);

                // RequestedName is null when no reference was given, so the message then carries
                // no list of available parameters.
                if (sourceResult.Param == null)
                {
                    errors.Add($"Output parameter not found on {fromObj.Name}" +
                               (sourceResult.RequestedName != null
                                   ? $" (requested: '{sourceResult.RequestedName}', available: {FormatAvailableParams(fromObj, isInput: false)})"
                                   : ""));
                    continue;
                }
                if (targetResult.Param == null)
                {
                    errors.Add($"Input parameter not found on {toObj.Name}" +
                               (targetResult.RequestedName != null
                                   ? $" (requested: '{targetResult.RequestedName}', available: {FormatAvailableParams(toObj, isInput: true)})"
                                   : ""));
                    continue;
                }

                // Collect warnings from fuzzy/fallback matching
                if (sourceResult.Warning != null) warnings.Add($"{fromObj.Name}: {sourceResult.Warning}");
                if (targetResult.Warning != null) warnings.Add($"{toObj.Name}: {targetResult.Warning}");

                // Type compatibility warning (non-blocking)
                var compatWarning = CheckTypeCompatibility(sourceResult.Param, targetResult.Param, fromObj.Name, toObj.Name);
                if (compatWarning != null) warnings.Add(compatWarning);

                var alreadyExists = false;
                // A duplicate is detected by the source parameter's instance GUID among the
                // target's current sources, and it counts as an error, not as connected.
                foreach (var src in targetResult.Param.Sources)
                {
                    if (src.InstanceGuid == sourceResult.Param.InstanceGuid)
                    {
                        alreadyExists = true;
                        break;
                    }
                }

                if (alreadyExists)
                {
                    errors.Add($"Connection already exists: {fromObj.Name}.{sourceResult.Param.Name} → {toObj.Name}.{targetResult.Param.Name}");
                    continue;
                }

                // The wire action must be added before AddSource, because it snapshots the
                // target's wires as they are now, and undo restores that snapshot.
                undo.AddAction(new GH_WireAction(targetResult.Param));
                targetResult.Param.AddSource(sourceResult.Param);
                connected++;
            }
            catch (Exception ex)
            {
                // Exceptions from one request become error text, for example GetInt32 on a
                // fractional index or GetString on a non-string reference, and the loop moves on.
                errors.Add($"Error: {ex.Message}");
            }
        }

        if (connected > 0)
        {
            // Recording once makes the whole batch a single undo step; NewSolution(true) then
            // recomputes the document with the new wires.
            doc.UndoUtil.RecordEvent(undo);
            doc.NewSolution(true);
        }

        // Empty warning and error lists are sent as null, and nextStep appears only when at least
        // one wire was added.
        return McpToolHelper.Json(new
        {
            connected,
            warnings = warnings.Count > 0 ? warnings : null,
            errors = errors.Count > 0 ? errors : null,
            nextStep = connected > 0 ? "Use set_values to configure component values, then validate_graph to check for issues." : null,
        });
    }

    private static Guid ParseGuid(string value)
    {
        return Guid.TryParse(value, out var g) ? g : Guid.Empty;
    }

    /// <summary>
    /// Resolved parameter plus any warning produced during resolution (fuzzy match, fallback).
    /// </summary>
    internal struct ParamResolveResult
    {
        /// <summary>
        /// Null Param means resolution failed; RequestedName holds the reference as text, for the
        /// caller's error message.
        /// </summary>
        public IGH_Param? Param;
        public string?    Warning;
        public string?    RequestedName;
    }

    internal static ParamResolveResult ResolveOutputParam(IGH_DocumentObject obj, JsonElement paramRef)
        => ResolveParam(obj, paramRef, isInput: false);

    internal static ParamResolveResult ResolveInputParam(IGH_DocumentObject obj, JsonElement paramRef)
        => ResolveParam(obj, paramRef, isInput: true);

    /// <summary>
    /// Resolves a parameter reference that is absent, a JSON number, or a string holding an index
    /// or a name, against the inputs or outputs of a component, or against a standalone parameter.
    /// </summary>
    private static ParamResolveResult ResolveParam(IGH_DocumentObject obj, JsonElement paramEl, bool isInput)
    {
        var result = new ParamResolveResult();

        // If paramEl is null/undefined, use the component itself if it's a Param, or default first param
        if (paramEl.ValueKind == JsonValueKind.Undefined ||
            paramEl.ValueKind == JsonValueKind.Null)
        {
            // With no reference, a component gives its first parameter on that side and a
            // standalone parameter gives itself; a component with none on that side gives null.
            result.Param = isInput ? GetDefaultInput(obj) : GetDefaultOutput(obj);
            return result;
        }

        if (obj is IGH_Component comp)
        {
            var paramList = isInput ? comp.Params.Input : comp.Params.Output;
            var direction = isInput ? "input" : "output";

            // Integer index
            if (paramEl.ValueKind == JsonValueKind.Number)
            {
                // GetInt32 throws for fractions or values outside int, and Execute catches that;
                // negative or too-large indexes fall through to the warning below.
                int idx = paramEl.GetInt32();
                if (idx >= 0 && idx < paramList.Count)
                {
                    result.Param = paramList[idx];
                    return result;
                }
                // RequestedName is set only on failure, so an in-range index produces no text for
                // the caller.
                result.RequestedName = idx.ToString();
                BedrockLog.Warn($"MCP connect: {direction} param index {idx} out of range on '{obj.Name}' (has {paramList.Count} {direction}s)");
                return result;
            }

            // String name — exact match by name or nickname first
            string? paramName = paramEl.GetString();
            result.RequestedName = paramName;
            if (paramName != null)
            {
                // A numeric string is always taken as an index, so "3" on a component with two
                // inputs fails with no name or fuzzy attempt and no fallback.
                if (int.TryParse(paramName, out int parsedIdx))
                {
                    if (parsedIdx >= 0 && parsedIdx < paramList.Count)
                    {
                        result.Param = paramList[parsedIdx];
                        return result;
                    }
                    BedrockLog.Warn($"MCP connect: {direction} param index {parsedIdx} out of range on '{obj.Name}' (has {paramList.Count} {direction}s)");
                    return result;
                }

                // 1. Exact match on Name or NickName
                var exact = paramList.FirstOrDefault(p =>
                    string.Equals(p.Name, paramName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(p.NickName, paramName, StringComparison.OrdinalIgnoreCase));
                if (exact != null)
                {
                    result.Param = exact;
                    return result;
                }

                // 2. Fuzzy match
                var fuzzy = FindFuzzyMatch(paramList, paramName);
                if (fuzzy != null)
                {
                    result.Param = fuzzy;
                    result.Warning = $"Fuzzy-matched {direction} param '{paramName}' → '{fuzzy.Name}' (NickName: '{fuzzy.NickName}')";
                    BedrockLog.Warn($"MCP connect: {result.Warning} on '{obj.Name}'");
                    return result;
                }

                // 3. Fallback: first param of matching direction
                if (paramList.Count > 0)
                {
                    result.Param = paramList[0];
                    var available = string.Join(", ", paramList.Select(p => $"'{p.Name}'"));
                    result.Warning = $"No {direction} param matching '{paramName}' found; fell back to first {direction} '{paramList[0].Name}' (available: {available})";
                    BedrockLog.Warn($"MCP connect: {result.Warning} on '{obj.Name}'");
                    return result;
                }
            }

            // Reached only when the component has no parameters on the requested side, leaving
            // Param null.
            return result;
        }

        // Not a component — must be a Param directly
        if (obj is IGH_Param param)
        {
            result.Param = param;
            return result;
        }

        return result;
    }

    /// <summary>
    /// Finds the best fuzzy match for a query string among a collection of Grasshopper parameters.
    /// Returns null if no match exceeds the minimum similarity threshold.
    /// </summary>
    private static IGH_Param? FindFuzzyMatch(IList<IGH_Param> paramList, string query)
    {
        // An empty query never fuzzy-matches, so ResolveParam moves on to its first-parameter
        // fallback.
        if (paramList.Count == 0 || string.IsNullOrEmpty(query)) return null;

        var queryLower = query.ToLowerInvariant();
        IGH_Param? best = null;
        double bestScore = 0.0;

        foreach (var p in paramList)
        {
            var nameScore     = FuzzyScore(p.Name,     queryLower);
            var nickNameScore = FuzzyScore(p.NickName, queryLower);
            var score         = Math.Max(nameScore, nickNameScore);

            // The comparison is strict, so when two parameters tie on score the earlier one in the
            // list wins.
            if (score > bestScore)
            {
                bestScore = score;
                best      = p;
            }
        }

        // Example: the query "radus" against "Radius" scores 1 − 1/6 ≈ 0.83 and is accepted;
        // scores below 0.5 give null.
        return bestScore >= 0.5 ? best : null;
    }

    /// <summary>
    /// Computes a fuzzy similarity score (0–1) between <paramref name="candidate"/> and
    /// <paramref name="queryLower"/> (already lowercased).
    /// Scores:
    ///   0.85 — prefix match (either way, including equal strings)
    ///   0.75 — candidate contains the query
    ///   0.70 — query contains the candidate
    ///   otherwise Levenshtein ratio
    /// </summary>
    private static double FuzzyScore(string candidate, string queryLower)
    {
        // An empty Name or NickName scores 0, so the other field decides that parameter's score.
        if (string.IsNullOrEmpty(candidate)) return 0.0;
        var candLower = candidate.ToLowerInvariant();

        // Example: the query "rad" scores 0.85 against "Radius", and so does the query "radius2",
        // because "radius" is its prefix.
        if (candLower.StartsWith(queryLower) || queryLower.StartsWith(candLower))
            return 0.85;

        // The length guard stops one- and two-letter queries from matching inside longer names;
        // these fall through to the edit-distance ratio.
        if (queryLower.Length >= 3 && candLower.Contains(queryLower))
            return 0.75;

        if (candLower.Length >= 3 && queryLower.Contains(candLower))
            return 0.70;

        // Levenshtein distance ratio
        var maxLen = Math.Max(candLower.Length, queryLower.Length);
        if (maxLen == 0) return 0.0;
        var dist = LevenshteinDistance(candLower, queryLower);
        return 1.0 - (double)dist / maxLen;
    }

    /// <summary>Standard Levenshtein edit distance between two strings.</summary>
    private static int LevenshteinDistance(string a, string b)
    {
        if (a.Length == 0) return b.Length;
        if (b.Length == 0) return a.Length;

        // dp[i, j] holds the edit distance between the first i chars of a and the first j chars of
        // b; the border rows hold pure deletion or insertion counts.
        var dp = new int[a.Length + 1, b.Length + 1];
        for (int i = 0; i <= a.Length; i++) dp[i, 0] = i;
        for (int j = 0; j <= b.Length; j++) dp[0, j] = j;

        for (int i = 1; i <= a.Length; i++)
            for (int j = 1; j <= b.Length; j++)
            {
                int cost = a[i - 1] == b[j - 1] ? 0 : 1;
                // The three terms are deletion, insertion and substitution, where substitution
                // costs nothing when the characters are equal.
                dp[i, j] = Math.Min(Math.Min(dp[i - 1, j] + 1, dp[i, j - 1] + 1), dp[i - 1, j - 1] + cost);
            }

        return dp[a.Length, b.Length];
    }

    /// <summary>
    /// Returns a warning string if the source and target data types differ and are not assignable,
    /// or <c>null</c> if the types look compatible (or if either type is unknown/generic).
    /// </summary>
    private static string? CheckTypeCompatibility(IGH_Param source, IGH_Param target, string sourceName, string targetName)
    {
        var sourceType = source.Type;
        var targetType = target.Type;

        // Unknown types — skip
        if (sourceType == null || targetType == null) return null;

        // Same type — fine
        if (sourceType == targetType) return null;

        // Target is a generic wrapper — accepts anything
        if (targetType == typeof(GH_ObjectWrapper) || targetType == typeof(IGH_Goo)) return null;

        // Both are in the same inheritance chain (e.g. GH_Point → GH_GeometricObject)
        if (targetType.IsAssignableFrom(sourceType)) return null;

        // Both are GH_Goo subtypes — may still auto-convert
        bool sourceGoo = typeof(IGH_Goo).IsAssignableFrom(sourceType);
        bool targetGoo = typeof(IGH_Goo).IsAssignableFrom(targetType);

        // When both types implement IGH_Goo, the softer message is returned and logged only at
        // debug level; other mismatches are logged as warnings.
        if (sourceGoo && targetGoo)
        {
            var msg = $"Type mismatch (may auto-convert): {sourceName}.{source.Name} outputs {sourceType.Name} but {targetName}.{target.Name} expects {targetType.Name}";
            BedrockLog.Debug($"MCP connect: {msg}");
            return msg;
        }

        // Non-GH types that are clearly different (e.g. double → string)
        var warning = $"Type mismatch: {sourceName}.{source.Name} outputs {sourceType.Name} but {targetName}.{target.Name} expects {targetType.Name}";
        BedrockLog.Warn($"MCP connect: {warning}");
        return warning;
    }

    /// <summary>
    /// Used only to build error text, so a component with no parameters on that side gives an empty
    /// string.
    /// </summary>
    private static string FormatAvailableParams(IGH_DocumentObject obj, bool isInput)
    {
        if (obj is IGH_Component comp)
        {
            var paramList = isInput ? comp.Params.Input : comp.Params.Output;
            return string.Join(", ", paramList.Select(p => $"'{p.Name}'"));
        }
        if (obj is IGH_Param p)
        {
            return $"'{p.Name}'";
        }
        return "(none)";
    }

    /// <summary>
    /// Gives the first output of a component, or the parameter itself, and null for a component
    /// with no outputs or any other object.
    /// </summary>
    private static IGH_Param? GetDefaultOutput(IGH_DocumentObject obj)
    {
        if (obj is IGH_Component comp && comp.Params.Output.Count > 0)
            return comp.Params.Output[0];
        if (obj is IGH_Param p)
            return p;
        return null;
    }

    /// <summary>
    /// Gives the first input of a component, or the parameter itself, and null for a component with
    /// no inputs or any other object.
    /// </summary>
    private static IGH_Param? GetDefaultInput(IGH_DocumentObject obj)
    {
        if (obj is IGH_Component comp && comp.Params.Input.Count > 0)
            return comp.Params.Input[0];
        if (obj is IGH_Param p)
            return p;
        return null;
    }
}
