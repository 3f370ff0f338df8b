// Stand-in for the host (Grasshopper): what the Bedrock menu's commands rely on beyond the rest of
// the stand-in: a removed object keeps its wires so that adding it back (redo, merge) restores them,
// and the geometry params are preview objects.
using System.Runtime.CompilerServices;

namespace Grasshopper.Kernel
{
    public partial class GH_Document
    {
        private static readonly ConditionalWeakTable<IGH_Param, List<(IGH_Param source, IGH_Param recipient, int slot)>> _keptWires =
            new ConditionalWeakTable<IGH_Param, List<(IGH_Param, IGH_Param, int)>>();

        /// <summary>Remembers the wires of objects about to be removed (before any is cut).</summary>
        private static void KeepWires(IEnumerable<IGH_DocumentObject> objs)
        {
            foreach (var p in objs.SelectMany(ParamsOf))
            {
                var wires = p.Sources.Select(s => (s, p, int.MaxValue)).Concat(p.Recipients.Select(r => (p, r, r.Sources.IndexOf(p)))).ToList();
                _keptWires.Remove(p);
                _keptWires.Add(p, wires);
            }
        }

        /// <summary>Puts back the remembered wires of objects added again whose other end is in this document.</summary>
        private void ReviveWires(IEnumerable<IGH_DocumentObject> objs)
        {
            bool Here(IGH_Param p) => m_objects.Contains(p.Attributes?.GetTopLevel?.DocObject ?? p);
            foreach (var p in objs.SelectMany(ParamsOf).ToList())
            {
                if (!_keptWires.TryGetValue(p, out var wires)) continue;
                _keptWires.Remove(p);
                foreach (var (source, recipient, slot) in wires)
                    if (Here(source) && Here(recipient)) recipient.AddSource(source, slot);
            }
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public partial class Param_Point : IGH_PreviewObject { public bool Hidden { get; set; } public bool IsPreviewCapable => true; }
    public partial class Param_Line : IGH_PreviewObject { public bool Hidden { get; set; } public bool IsPreviewCapable => true; }
    public partial class Param_Curve : IGH_PreviewObject { public bool Hidden { get; set; } public bool IsPreviewCapable => true; }
    public partial class Param_Mesh : IGH_PreviewObject { public bool Hidden { get; set; } public bool IsPreviewCapable => true; }
    public partial class Param_Brep : IGH_PreviewObject { public bool Hidden { get; set; } public bool IsPreviewCapable => true; }
}
