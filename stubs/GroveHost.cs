// Stand-in for the host (Grasshopper and RhinoCommon parts): what the Grove UI builder calls —
// more param overloads, tree branch counts, document context changes (a document shown, put away or
// closed), false-colour mesh drawing and Rhino's panel registry, which shows a registered panel as an Eto form.
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public abstract partial class GH_ParamManager
    {
        public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, Interval @default) => AddP<Param_Interval, GH_Interval>(name, nickname, description, access, new object[] { @default });
        public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, Point3d @default) => AddP<Param_Point, GH_Point>(name, nickname, description, access, new object[] { @default });
    }

    public enum GH_DocumentContext { None, Loaded, Unloaded, Open, Close, Lock, Unlock }

    public abstract partial class GH_DocumentObject
    {
        public virtual void DocumentContextChanged(GH_Document document, GH_DocumentContext context) { }
    }

    public partial class GH_Document
    {
        /// <summary>Tells every object that the document was shown on the canvas, put away or closed.</summary>
        internal void ChangeContext(GH_DocumentContext context)
        {
            foreach (var obj in m_objects.OfType<GH_DocumentObject>().ToList()) obj.DocumentContextChanged(this, context);
        }
    }
}

namespace Grasshopper
{
    public partial class DataTree<T>
    {
        public int BranchCount => _branches.Count;
    }
}

namespace Rhino.Display
{
    public partial class DisplayPipeline
    {
        public void DrawMeshFalseColors(Mesh mesh) => Record("MeshFalseColors", $"{mesh.Vertices.Count} vertices, colour {(mesh.VertexColors.Count > 0 ? mesh.VertexColors[0].ToArgb() : 0):X8}");
    }
}

namespace Rhino.PlugIns
{
    public partial class PlugIn { }
}

namespace Rhino.UI
{
    /// <summary>Rhino's panel registry: a registered panel class (found by its Guid attribute) opens in its own Eto form.</summary>
    public static partial class Panels
    {
        private static readonly Dictionary<Guid, (Type type, string caption)> _registered = new Dictionary<Guid, (Type, string)>();
        private static readonly Dictionary<Guid, Eto.Forms.Form> _open = new Dictionary<Guid, Eto.Forms.Form>();
        public static void RegisterPanel(PlugIns.PlugIn plugin, Type panelType, string caption, System.Drawing.Icon icon) => _registered[panelType.GUID] = (panelType, caption);
        public static void OpenPanel(Guid panelId)
        {
            if (_open.TryGetValue(panelId, out var shown)) { shown.BringToFront(); return; }
            if (!_registered.TryGetValue(panelId, out var reg)) return;
            var form = new Eto.Forms.Form { Title = reg.caption, Content = (Eto.Forms.Control)Activator.CreateInstance(reg.type, true), ClientSize = new Eto.Drawing.Size(360, 480) };
            form.Closed += (s, e) => _open.Remove(panelId);
            _open[panelId] = form;
            form.Show();
        }
    }
}
