using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Reflection-based utility for detecting, reading, and writing code inside
    /// Grasshopper scripting components without compile-time dependencies.
    /// </summary>
    internal static class ScriptComponentHelper
    {
        // --- Known component GUIDs ---

        // C# Script
        private static readonly HashSet<string> CSharpGuids = new(StringComparer.OrdinalIgnoreCase)
        {
            "b6ba1144-02d6-4a2d-b53c-ec62e290eeb7",
            "c388b643-1846-4500-9c52-42ba5cf23f21",
            "975e0a2a-6c2f-4f12-8f0a-fa0d88dc2b13",
            "a9a8ebd2-fff5-4c44-a8f5-739736d129ba",
        };

        // Python Script
        private static readonly HashSet<string> PythonGuids = new(StringComparer.OrdinalIgnoreCase)
        {
            "410755b1-224a-4c1e-a407-bf32fb45ea7e",
            "57e8b6de-0ee5-4aba-8c5d-2dd4b7b48e9d",
            "414755b1-224a-4c1e-a407-bf32fb45ea7e",
            "719467e6-7cf5-4848-99b0-c5dd57e5442c",
            "97aa26ef-88ae-4ba6-98a6-ed6ddeca11d1",
        };

        // VB Script
        private static readonly HashSet<string> VBGuids = new(StringComparer.OrdinalIgnoreCase)
        {
            "079bd9bd-54a0-41d4-98af-db999015f63d",
        };

        // All script GUIDs combined
        private static readonly HashSet<string> AllScriptGuids;

        // --- Code source property paths ---

        /// <summary>
        /// Property paths to attempt when injecting code into a scripting component,
        /// tried in order until one succeeds.
        /// </summary>
        private static readonly string[] InjectionPaths = new[]
        {
            // SetSource(string) method, if the component has one.
            "SetSource",
            "ScriptSource.Script",
            "ScriptSource.ScriptCode",
            "ScriptSource.Text",
            "Script.Text",
            "Code",
            "Source",
            "Text",
            "ScriptText",
        };

        /// <summary>
        /// Property paths to attempt when extracting code from a scripting component,
        /// tried in order until one succeeds.
        /// </summary>
        private static readonly string[] ExtractionPaths = new[]
        {
            // TryGetSource(out string) method, if the component has one.
            "TryGetSource",
            "ScriptSource",
            "Script",
            "Code",
            "Source",
            "SourceCode",
            "Text",
        };

        // Nested text properties tried when a path resolves to a non-string object.
        private static readonly string[] NestedTextProperties = new[]
        {
            "Text", "Code", "Source", "Value", "Script", "ScriptCode", "SourceCode", "ScriptText",
        };

        // RhinoCode Context sub-object property names that may hold code text.
        private static readonly string[] ContextCodeProperties = new[]
        {
            "Code", "Script", "ScriptCode", "Text", "Content", "Source",
        };

        // --- Static initialiser ---

        static ScriptComponentHelper()
        {
            AllScriptGuids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var g in CSharpGuids) AllScriptGuids.Add(g);
            foreach (var g in PythonGuids) AllScriptGuids.Add(g);
            foreach (var g in VBGuids) AllScriptGuids.Add(g);
        }

        // -------------------------------------------------------------------------
        // Detection
        // -------------------------------------------------------------------------

        /// <summary>
        /// Returns true when the object is any known scripting component — by GUID
        /// or by instance-description name heuristics.
        /// </summary>
        public static bool IsScriptComponent(IGH_DocumentObject? obj)
        {
            if (obj is null) return false;

            // Fast-path: known GUID
            if (AllScriptGuids.Contains(obj.ComponentGuid.ToString()))
                return true;

            // Heuristic: check the instance-description name and the runtime type name
            string name = (obj.Name ?? "").ToLowerInvariant();
            string typeName = (obj.GetType().FullName ?? "").ToLowerInvariant();

            // The name test is a plain substring match, so any component whose name or runtime
            // type name merely contains "script", "python", "c#", "csharp" or "rhinocode" is
            // treated as a script component, including ones with no readable code.
            return name.Contains("script") || name.Contains("python") || name.Contains("c#") ||
                   name.Contains("csharp") ||
                   typeName.Contains("script") || typeName.Contains("python") ||
                   typeName.Contains("csharp") || typeName.Contains("rhinocode");
        }

        /// <summary>
        /// Returns a human-readable language string for the given component, or "Unknown".
        /// </summary>
        public static string GetScriptLanguage(IGH_DocumentObject? obj)
        {
            if (obj is null) return "Unknown";

            string guid = obj.ComponentGuid.ToString();
            if (CSharpGuids.Contains(guid)) return "C#";
            if (PythonGuids.Contains(guid)) return "Python";
            if (VBGuids.Contains(guid))     return "VB.NET";

            // Heuristic fallback — check both instance-description Name and runtime type name
            string name = (obj.Name ?? "").ToLowerInvariant();
            string typeName = (obj.GetType().FullName ?? "").ToLowerInvariant();

            // Python is checked before C# and C# before VB, so a name matching several words
            // resolves to the earliest. The "vb" test is a bare substring and matches any name or
            // type name containing those two letters.
            if (name.Contains("python") || typeName.Contains("python")) return "Python";
            if (name.Contains("c#") || name.Contains("csharp") || typeName.Contains("csharp")) return "C#";
            if (name.Contains("vb") || typeName.Contains("vb"))         return "VB.NET";

            return "Unknown";
        }

        // -------------------------------------------------------------------------
        // Code injection
        // -------------------------------------------------------------------------

        /// <summary>
        /// Attempts to write <paramref name="code"/> into the scripting component using
        /// multiple reflection strategies in priority order.
        /// Returns true when injection succeeds.
        /// </summary>
        public static bool InjectCode(IGH_DocumentObject obj, string code)
        {
            // An empty or null code string is rejected up front, so this method can never be used
            // to clear a component's source.
            if (obj is null || string.IsNullOrEmpty(code)) return false;

            // Strategy 1 — dotted property paths
            foreach (string path in InjectionPaths)
            {
                // Order matters: the first strategy that reports success wins and later ones are
                // never tried, so a broad match early in the list can shadow a more precise one
                // further down.
                if (TrySetNestedValue(obj, path, code))
                {
                    BedrockLog.Debug($"ScriptComponentHelper: Injected code via path '{path}'");
                    return true;
                }
            }

            // Strategy 2 — RhinoCode component: write into the Context sub-object
            if (TrySetRhinoCodeScript(obj, code))
            {
                BedrockLog.Debug("ScriptComponentHelper: Injected code via RhinoCode Context");
                return true;
            }

            // Strategy 3 — a writeable string property with a well-known code/script name
            if (TrySetAnyCodeProperty(obj, code))
            {
                BedrockLog.Debug("ScriptComponentHelper: Injected code via property scan");
                return true;
            }

            // Strategy 4 — any public/private string field whose name suggests code or script
            if (TrySetCodeField(obj, code))
            {
                BedrockLog.Debug("ScriptComponentHelper: Injected code via field scan");
                return true;
            }

            BedrockLog.Debug($"ScriptComponentHelper: All injection strategies failed for '{obj.Name}'");
            return false;
        }

        // -------------------------------------------------------------------------
        // Code extraction
        // -------------------------------------------------------------------------

        /// <summary>
        /// Attempts to read the code string from a scripting component using
        /// multiple reflection strategies.
        /// Returns null when the code cannot be determined.
        /// </summary>
        public static string? ExtractCode(IGH_DocumentObject obj)
        {
            if (obj is null) return null;

            // Strategy 1 — known property paths
            foreach (string path in ExtractionPaths)
            {
                string? result = TryExtractFromPath(obj, path);
                // Empty or null results from a path do not stop the search; only a non-empty
                // string ends it.
                if (!string.IsNullOrEmpty(result)) return result;
            }

            // Strategy 2 — RhinoCode component: read the Context sub-object
            string? rhinoResult = TryExtractRhinoCodeScript(obj);
            if (!string.IsNullOrEmpty(rhinoResult)) return rhinoResult;

            // Strategy 3 — field scan: any field holding a non-trivial string
            return TryExtractFromFields(obj);
        }

        // -------------------------------------------------------------------------
        // Error / warning retrieval
        // -------------------------------------------------------------------------

        /// <summary>
        /// Returns runtime error messages for the component via the
        /// <see cref="IGH_ActiveObject"/> interface.
        /// </summary>
        public static List<string> GetRuntimeErrors(IGH_DocumentObject obj)
        {
            var errors = new List<string>();

            // Objects that are not IGH_ActiveObject yield an empty list, never null, so callers
            // can enumerate the result directly.
            if (obj is IGH_ActiveObject active)
            {
                var msgs = active.RuntimeMessages(GH_RuntimeMessageLevel.Error);
                // A null message collection is treated as no messages.
                if (msgs is not null) errors.AddRange(msgs);
            }

            return errors;
        }

        /// <summary>
        /// Returns runtime warning messages for the component.
        /// </summary>
        public static List<string> GetRuntimeWarnings(IGH_DocumentObject obj)
        {
            var warnings = new List<string>();

            if (obj is IGH_ActiveObject active)
            {
                var msgs = active.RuntimeMessages(GH_RuntimeMessageLevel.Warning);
                if (msgs is not null) warnings.AddRange(msgs);
            }

            return warnings;
        }

        // -------------------------------------------------------------------------
        // Private reflection helpers — injection
        // -------------------------------------------------------------------------

        /// <summary>
        /// Navigates a dot-separated property path from <paramref name="obj"/> and,
        /// when the final property is a writeable string, sets it to <paramref name="value"/>.
        /// Special sentinel path <c>"SetSource"</c> invokes the method with that name.
        /// </summary>
        private static bool TrySetNestedValue(object obj, string path, string value)
        {
            try
            {
                // Special case: SetSource(string) method
                if (path == "SetSource")
                {
                    // The lookup asks for the overload taking a single string, so a SetSource with
                    // any other signature is ignored. Reaching this method counts as success even
                    // if the invoked method itself ignores the value; only an exception (logged
                    // below) makes it fail.
                    var setSourceMethod = obj.GetType().GetMethod(
                        "SetSource",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                        null,
                        new[] { typeof(string) },
                        null);
                    if (setSourceMethod != null)
                    {
                        setSourceMethod.Invoke(obj, new object[] { value });
                        return true;
                    }
                    return false;
                }

                string[] parts = path.Split('.');
                object? current = obj;

                // Navigate every segment except the last
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    // Every segment except the last must resolve to a non-null readable property;
                    // any gap ends the attempt with false rather than throwing, so the caller
                    // moves on to the next path.
                    var prop = current!.GetType().GetProperty(parts[i],
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (prop is null || !prop.CanRead) return false;
                    current = prop.GetValue(current);
                    if (current is null) return false;
                }

                // Set the final property
                var finalProp = current!.GetType().GetProperty(parts[parts.Length - 1],
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // Only a writeable property typed exactly as string is set. A path whose final
                // property is some other type, or read-only, falls through to false even though
                // navigation succeeded.
                if (finalProp is not null && finalProp.CanWrite && finalProp.PropertyType == typeof(string))
                {
                    finalProp.SetValue(current, value);
                    return true;
                }
            }
            catch (Exception ex)
            {
                BedrockLog.Debug($"ScriptComponentHelper: TrySetNestedValue '{path}' failed: {ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Navigates the RhinoCode component's <c>Context</c> sub-object and sets
        /// the first writeable string property found whose name matches a known code-text
        /// property, or else the first string field whose name suggests script content.
        /// </summary>
        private static bool TrySetRhinoCodeScript(object obj, string code)
        {
            try
            {
                Type t = obj.GetType();
                object? contextObj = null;

                // Locate the Context object — may be internal field or property
                var contextField = t.GetField("Context",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (contextField is not null)
                {
                    contextObj = contextField.GetValue(obj);
                }
                else
                {
                    var contextProp = t.GetProperty("Context",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (contextProp is not null && contextProp.CanRead)
                        contextObj = contextProp.GetValue(obj);
                }

                if (contextObj is null) return false;
                Type contextType = contextObj.GetType();

                // Walk known code-bearing property names on the Context object
                foreach (string propName in ContextCodeProperties)
                {
                    var prop = contextType.GetProperty(propName,
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (prop is not null && prop.CanWrite && prop.PropertyType == typeof(string))
                    {
                        prop.SetValue(contextObj, code);
                        return true;
                    }
                }

                // Walk fields on the Context object
                foreach (var fi in contextType.GetFields(
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    // After the known property names fail, the first string field whose name
                    // contains "code", "script" or "text" is overwritten. Field order from
                    // reflection is not guaranteed, so with several matches which one is written
                    // is not fixed.
                    if (fi.FieldType != typeof(string)) continue;
                    string lowerName = fi.Name.ToLowerInvariant();
                    if (lowerName.Contains("code") || lowerName.Contains("script") ||
                        lowerName.Contains("text"))
                    {
                        fi.SetValue(contextObj, code);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                BedrockLog.Debug($"ScriptComponentHelper: TrySetRhinoCodeScript failed: {ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Tries a list of well-known code/script property names and sets the first
        /// one that is a writeable string property.
        /// </summary>
        private static bool TrySetAnyCodeProperty(object obj, string code)
        {
            try
            {
                Type t = obj.GetType();

                // Well-known names
                string[] exactNames = {
                    "Script", "ScriptCode", "SourceCode", "PythonScript", "CSharpScript",
                    "CodeInput", "ScriptText", "UserCode", "Body", "Content"
                };
                foreach (string name in exactNames)
                {
                    var prop = t.GetProperty(name,
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (prop is not null && prop.CanWrite && prop.PropertyType == typeof(string))
                    {
                        prop.SetValue(obj, code);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                BedrockLog.Debug($"ScriptComponentHelper: TrySetAnyCodeProperty failed: {ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Scans all fields on the object and sets the first string field whose name
        /// contains "script", "code", "source", or "text".
        /// </summary>
        private static bool TrySetCodeField(object obj, string code)
        {
            try
            {
                foreach (var fi in obj.GetType().GetFields(
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (fi.FieldType != typeof(string)) continue;
                    string lowerName = fi.Name.ToLowerInvariant();
                    // This scan also accepts "source", unlike the Context field scan. Any matching
                    // string field is overwritten, regardless of whether it holds code.
                    if (lowerName.Contains("script") || lowerName.Contains("code") ||
                        lowerName.Contains("source") || lowerName.Contains("text"))
                    {
                        fi.SetValue(obj, code);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                BedrockLog.Debug($"ScriptComponentHelper: TrySetCodeField failed: {ex.Message}");
            }

            return false;
        }

        // -------------------------------------------------------------------------
        // Private reflection helpers — extraction
        // -------------------------------------------------------------------------

        /// <summary>
        /// Navigates a named path from <paramref name="obj"/> and returns the resulting
        /// string if non-empty. Handles the special case of <c>"TryGetSource"</c>.
        /// </summary>
        private static string? TryExtractFromPath(object obj, string path)
        {
            try
            {
                // Special case: call TryGetSource(out string)
                if (path == "TryGetSource")
                {
                    var mi = obj.GetType().GetMethod("TryGetSource",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (mi is not null)
                    {
                        object?[] args = { null };
                        // The out parameter comes back through args[0]. A false return, a
                        // non-string value or an empty string all yield null so the next
                        // extraction path is tried.
                        if (mi.Invoke(obj, args) is true && args[0] is string src && !string.IsNullOrEmpty(src))
                            return src;
                    }
                    return null;
                }

                string[] parts = path.Split('.');
                object? current = obj;
                foreach (string part in parts)
                {
                    var prop = current?.GetType().GetProperty(part,
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (prop is null || !prop.CanRead) return null;
                    current = prop.GetValue(current);
                    if (current is null) return null;
                }

                // Direct string result
                if (current is string s && !string.IsNullOrEmpty(s) && s.Length > 5)
                    return s;

                // Non-string result — walk its nested text properties
                if (current is not null)
                    return TryExtractNestedText(current);
            }
            catch
            {
                // Reflection failures are expected for many property paths
            }

            return null;
        }

        /// <summary>
        /// Given a non-string object, looks for one of the common text/code properties
        /// and returns its value if it is a non-empty string longer than 5 characters.
        /// </summary>
        private static string? TryExtractNestedText(object obj)
        {
            if (obj is null) return null;
            Type t = obj.GetType();

            foreach (string propName in NestedTextProperties)
            {
                // Each property is tried in its own try block so an exception from one getter does
                // not stop the remaining names from being checked.
                try
                {
                    var prop = t.GetProperty(propName,
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (prop is not null && prop.CanRead && prop.PropertyType == typeof(string))
                    {
                        string? val = prop.GetValue(obj) as string;
                        if (!string.IsNullOrEmpty(val) && val.Length > 5) return val;
                    }
                }
                catch
                {
                    // Continue trying other property names
                }
            }

            return null;
        }

        /// <summary>
        /// Specifically handles RhinoCode components — reads the Context sub-object
        /// and looks for a code-bearing string property on it.
        /// Returns the first non-empty value longer than 5 characters.
        /// </summary>
        private static string? TryExtractRhinoCodeScript(object obj)
        {
            try
            {
                Type t = obj.GetType();
                object? contextObj = null;

                var contextField = t.GetField("Context",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (contextField is not null)
                {
                    contextObj = contextField.GetValue(obj);
                }
                else
                {
                    var contextProp = t.GetProperty("Context",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (contextProp is not null && contextProp.CanRead)
                        contextObj = contextProp.GetValue(obj);
                }

                // Extraction reads only the known property names on Context; unlike injection it
                // does not scan Context's fields, so code written there by the field fallback is
                // not read back by this step.
                if (contextObj is null) return null;
                Type contextType = contextObj.GetType();

                // Check known code-text property names on the Context object itself
                foreach (string propName in ContextCodeProperties)
                {
                    var prop = contextType.GetProperty(propName,
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (prop is not null && prop.CanRead && prop.PropertyType == typeof(string))
                    {
                        string? val = prop.GetValue(contextObj) as string;
                        if (!string.IsNullOrEmpty(val) && val.Length > 5) return val;
                    }
                }
            }
            catch
            {
                // Continue to other strategies
            }

            return null;
        }

        /// <summary>
        /// Scans all reflected fields whose name hints at holding code and returns the
        /// first string value longer than 5 characters, or the nested text of a
        /// non-string field value.
        /// </summary>
        private static string? TryExtractFromFields(object obj)
        {
            try
            {
                foreach (var fi in obj.GetType().GetFields(
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    // Fields are filtered by name before being read, so getter-free access never
                    // touches unrelated fields. A non-string match is probed one level deep for
                    // nested text.
                    string lowerName = fi.Name.ToLowerInvariant();
                    if (!lowerName.Contains("script") && !lowerName.Contains("code") &&
                        !lowerName.Contains("source") && !lowerName.Contains("text"))
                        continue;

                    object? val = fi.GetValue(obj);
                    if (val is string s && !string.IsNullOrEmpty(s) && s.Length > 5) return s;
                    if (val is not null)
                    {
                        string? nested = TryExtractNestedText(val);
                        if (!string.IsNullOrEmpty(nested)) return nested;
                    }
                }
            }
            catch
            {
                // Fallback failed — return null
            }

            return null;
        }
    }
}
