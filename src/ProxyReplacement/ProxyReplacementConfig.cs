using System.Collections.Generic;
using Grasshopper;

namespace Bedrock.ProxyReplacement
{
    /// <summary>
    /// Settings entries for proxy component replacement.
    ///
    /// GENERALISATION FRAMEWORK
    /// ─────────────────────────
    /// The ProxyReplacement feature works on any "rule" that pairs a missing
    /// Metahopper component GUID with a real (vanilla or third-party) component
    /// that should be substituted in its place.
    ///
    /// To add a new replacement:
    ///   1. Create a class that inherits <see cref="ProxyReplacementRule"/> and
    ///      implements <see cref="ProxyReplacementRule.TargetComponentGuid"/>
    ///      and <see cref="ProxyReplacementRule.CreateReplacement"/>.
    ///   2. Add an instance to <see cref="Rules"/> below.
    ///
    /// Each rule gets its own on/off setting so researchers can work with the
    /// original Metahopper component names when they want to.
    /// </summary>
    public static class ProxyReplacementConfig
    {
        // ── Global kill switch ───────────────────────────────────────────────────
        private const string Prefix = "Bedrock.ProxyReplacement.";

        /// <summary>
        /// Defaults to true when the key has never been written.
        /// </summary>
        public static bool Enabled
        {
            get => Instances.Settings.GetValue($"{Prefix}Enabled", true);
            set => Instances.Settings.SetValue($"{Prefix}Enabled", value);
        }

        // ── Per-rule helpers ─────────────────────────────────────────────────────

        /// <summary>Returns whether the given rule is enabled (default: true).</summary>
        public static bool IsRuleEnabled(ProxyReplacementRule rule)
            => Instances.Settings.GetValue(RuleKey(rule), true);

        /// <summary>Enables or disables a specific rule.</summary>
        public static void SetRuleEnabled(ProxyReplacementRule rule, bool enabled)
            => Instances.Settings.SetValue(RuleKey(rule), enabled);

        /// <summary>
        /// The key uses the GUID in "N" format, 32 hex digits with no hyphens, after
        /// "Bedrock.ProxyReplacement.Rule.". Two rules with the same target GUID therefore share
        /// one on/off setting.
        /// </summary>
        private static string RuleKey(ProxyReplacementRule rule)
            => $"{Prefix}Rule.{rule.TargetComponentGuid:N}";

        // ── Rule registry ────────────────────────────────────────────────────────

        /// <summary>
        /// All registered replacement rules.  Add new instances here to extend
        /// the proxy-replacement feature to additional components.
        /// </summary>
        public static readonly List<ProxyReplacementRule> Rules =
        [
            new AutoGraphDataDescriptionRule(),
        ];
    }
}
