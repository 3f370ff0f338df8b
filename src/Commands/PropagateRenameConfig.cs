/*
 * Stores whether nickname propagation is on under one settings key, defaulting to on when the key
 * was never written.
 */
using Grasshopper;

namespace Bedrock.Commands
{
    public static class PropagateRenameConfig
    {
        private const string Key = "Bedrock.PropagateRename.Enabled";

        public static bool Enabled
        {
            get => Instances.Settings.GetValue(Key, true);
            set => Instances.Settings.SetValue(Key, value);
        }
    }
}
