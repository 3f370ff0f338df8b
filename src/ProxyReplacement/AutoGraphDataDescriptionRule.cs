/*
 * Maps one target component id to a replacement rule that turns a proxy of that component into a
 * new generic-object parameter, whatever the proxy holds.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace Bedrock.ProxyReplacement;

public sealed class AutoGraphDataDescriptionRule : ProxyReplacementRule
{
    private static readonly Guid _guid = Guid.Parse("1f236b21-abc9-4888-b622-98afdf08d15f");

    public override Guid TargetComponentGuid => _guid;
    public override string DisplayName => "AutoGraph Data Description";

    public override IGH_DocumentObject CreateReplacement(IGH_DocumentObject proxy)
        => new Param_GenericObject();
}
