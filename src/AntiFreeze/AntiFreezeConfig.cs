using Grasshopper;

namespace Bedrock.AntiFreeze
{
    /// <summary>
    /// Persisted anti-freeze settings, read from/written to Rhino's Grasshopper
    /// settings store under the <c>Bedrock.AntiFreeze.*</c> namespace.
    /// </summary>
    public static class AntiFreezeConfig
    {
        /// <summary>
        /// Settings keys are this prefix plus the property name, e.g.
        /// "Bedrock.AntiFreeze.TimeoutSeconds".
        /// </summary>
        private const string Prefix = "Bedrock.AntiFreeze.";

        /// <summary>
        /// Maximum seconds a GH solution may run before it is aborted. 0 disables
        /// the timeout.
        /// </summary>
        public static int TimeoutSeconds
        {
            // Defaults to 2 seconds when the setting has never been stored.
            get => Instances.Settings.GetValue(Prefix + nameof(TimeoutSeconds), 2);
            set => Instances.Settings.SetValue(Prefix + nameof(TimeoutSeconds), value);
        }

        public static bool IsEnabled => TimeoutSeconds > 0;
    }
}
