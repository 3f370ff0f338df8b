using System;
using Grasshopper.Kernel;

namespace Bedrock.ProxyReplacement
{
    /// <summary>
    /// Base class for a single proxy-replacement rule: pairs the GUID of a
    /// missing component with a factory for the object that takes its place.
    /// </summary>
    public abstract class ProxyReplacementRule
    {
        /// <summary>GUID of the missing component this rule replaces.</summary>
        public abstract Guid TargetComponentGuid { get; }

        /// <summary>Human-readable name used in log messages.</summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Creates the replacement object for <paramref name="proxy"/>.
        /// The returned object is not yet part of any document.
        /// Return null to skip this proxy.
        /// </summary>
        public abstract IGH_DocumentObject CreateReplacement(IGH_DocumentObject proxy);
    }
}
