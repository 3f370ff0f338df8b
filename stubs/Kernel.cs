// Stand-in for the host (Grasshopper): the kernel's object model (objects, params, attributes).
using System.Drawing.Drawing2D;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_Exposure { hidden = 0, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64, septenary = 128, obscure = 65536 }
    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }
    public enum GH_ParamWireDisplay { @default, faint, hidden }
    public enum GH_IconDisplayMode { application, icon, name }
    public enum GH_ParamKind { unknown, input, output, floating }
    public enum GH_DataMapping { None, Flatten, Graft }
    public enum GH_ParameterSide { Input, Output }
    public enum GH_ObjectType { None, CompiledObject, UserObject }
    public enum GH_ObjectEventType { NickName, NickNameAccepted, Icon, IconDisplayMode, Layout, PersistentData, DataMapping, Sources, Options, Custom }
    public enum GH_ProcessStep { PreProcess, Process, PostProcess }
    public enum GH_ParamData { @void, local, remote }
    public enum GH_ObjectResponse { Ignore, Capture, Release, Handled }

    public delegate void GH_ScheduleDelegate(GH_Document doc);

    public interface IGH_InstanceDescription
    {
        Guid InstanceGuid { get; }
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription
    {
        Guid ComponentGuid { get; }
        IGH_Attributes Attributes { get; set; }
        GH_Exposure Exposure { get; }
        Bitmap Icon_24x24 { get; }
        GH_IconDisplayMode IconDisplayMode { get; set; }
        bool Obsolete { get; }
        void CreateAttributes();
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
        void ExpirePreview(bool redraw);
        void NewInstanceGuid();
        void NewInstanceGuid(Guid id);
        bool AppendMenuItems(ToolStripDropDown menu);
        event IGH_DocumentObject.ObjectChangedEventHandler ObjectChanged;
        delegate void ObjectChangedEventHandler(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e);
        bool Write(GH_IO.Serialization.GH_IWriter writer);
        bool Read(GH_IO.Serialization.GH_IReader reader);
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        void ClearRuntimeMessages();
        void ClearData();
        void ComputeData();
        void CollectData();
        bool Expired { get; }
    }

    public interface IGH_PreviewObject { bool Hidden { get; set; } bool IsPreviewCapable { get; } }

    public interface IGH_DocumentOwner { }

    public partial class GH_ObjectChangedEventArgs : EventArgs
    {
        public GH_ObjectChangedEventArgs(GH_ObjectEventType type) { Type = type; }
        public GH_ObjectEventType Type { get; }
    }

    public interface IGH_ResponsiveObject
    {
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e);
        GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e);
    }

    public interface IGH_Attributes : IGH_ResponsiveObject
    {
        IGH_DocumentObject DocObject { get; }
        IGH_Attributes Parent { get; set; }
        IGH_Attributes GetTopLevel { get; }
        bool IsTopLevel { get; }
        PointF Pivot { get; set; }
        RectangleF Bounds { get; set; }
        bool Selected { get; set; }
        bool HasInputGrip { get; }
        bool HasOutputGrip { get; }
        PointF InputGrip { get; }
        PointF OutputGrip { get; }
        Guid InstanceGuid { get; }
        void ExpireLayout();
        void PerformLayout();
        bool IsPickRegion(PointF point);
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
    }

    /// <summary>Attributes: hold the pivot, the bounds and the selection of one object.</summary>
    public partial class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        private PointF _pivot;
        public GH_Attributes(T owner) { Owner = owner; }
        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public IGH_Attributes Parent { get; set; }
        public IGH_Attributes GetTopLevel => Parent == null ? this : Parent.GetTopLevel;
        public bool IsTopLevel => Parent == null;
        public virtual PointF Pivot
        {
            get => _pivot;
            set { var d = new SizeF(value.X - _pivot.X, value.Y - _pivot.Y); _pivot = value; Bounds = new RectangleF(Bounds.Location + d, Bounds.Size); }
        }
        public virtual RectangleF Bounds { get; set; }
        public virtual bool Selected { get; set; }
        public virtual bool HasInputGrip => Owner is IGH_Param;
        public virtual bool HasOutputGrip => Owner is IGH_Param;
        public virtual PointF InputGrip => new PointF(Bounds.Left, (Bounds.Top + Bounds.Bottom) / 2);
        public virtual PointF OutputGrip => new PointF(Bounds.Right, (Bounds.Top + Bounds.Bottom) / 2);
        public Guid InstanceGuid => Owner.InstanceGuid;
        /// <summary>
        /// This does nothing in this stub, so nothing recomputes Bounds after a change; in
        /// Grasshopper it marks the layout as expired so that it is laid out again before the next
        /// redraw.
        /// </summary>
        public virtual void ExpireLayout() { }
        public virtual void PerformLayout() { Layout(); }
        protected virtual void Layout()
        {
            if (Bounds.Width <= 0) Bounds = new RectangleF(Pivot.X, Pivot.Y, 50, 20);
        }
        public virtual bool IsPickRegion(PointF point) => Bounds.Contains(point);
        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel) => Render(canvas, canvas.Graphics, channel);
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }
        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e) => GH_ObjectResponse.Ignore;
    }

    public partial class GH_InstanceDescription : IGH_InstanceDescription
    {
        private string _nickName;
        public GH_InstanceDescription() { }
        public GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
        { Name = name; _nickName = nickname; Description = description; Category = category; SubCategory = subCategory; }
        public Guid InstanceGuid { get; private set; } = Guid.NewGuid();
        public virtual string Name { get; set; } = "";
        public virtual string NickName { get => _nickName ?? Name; set => _nickName = value; }
        public virtual string Description { get; set; } = "";
        public virtual string Category { get; set; } = "";
        public virtual string SubCategory { get; set; } = "";
        public void NewInstanceGuid() => InstanceGuid = Guid.NewGuid();
        public void NewInstanceGuid(Guid id) => InstanceGuid = id;
    }

    /// <summary>The base of every object on a document.</summary>
    public abstract partial class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        protected GH_DocumentObject() { }
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }
        internal GH_Document m_document;
        public abstract Guid ComponentGuid { get; }
        public IGH_Attributes m_attributes;
        public IGH_Attributes Attributes { get => m_attributes; set => m_attributes = value; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;
        public virtual bool Obsolete => false;
        public GH_IconDisplayMode IconDisplayMode { get; set; } = GH_IconDisplayMode.application;
        public virtual void CreateAttributes() { m_attributes = new GH_Attributes<IGH_DocumentObject>(this); }
        public GH_Document OnPingDocument() => m_document;
        public virtual void ExpireSolution(bool recompute)
        {
            m_document?.ExpireObject(this);
            if (recompute) m_document?.NewSolution(false);
        }
        public virtual void ExpirePreview(bool redraw) { if (redraw) Rhino.RhinoDoc.ActiveDoc?.Views.Redraw(); }
        public event IGH_DocumentObject.ObjectChangedEventHandler ObjectChanged;
        public void OnObjectChanged(GH_ObjectEventType type) => ObjectChanged?.Invoke(this, new GH_ObjectChangedEventArgs(type));
        public void OnObjectChanged(GH_ObjectChangedEventArgs e) => ObjectChanged?.Invoke(this, e);
        public GH_UndoRecord RecordUndoEvent(string name)
        {
            var doc = OnPingDocument();
            if (doc == null) return null;
            var record = new GH_UndoRecord(name, new Undo.Actions.GH_GenericObjectAction(this));
            doc.UndoUtil.RecordEvent(record);
            return record;
        }
        /// <summary>The context menu: a name box (Enter accepts the name), Preview on/off for a previewable object, then the object's own items.</summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            var name = new ToolStripTextBox { Text = NickName };
            name.KeyDown += (s, e) =>
            {
                if (e.KeyCode != Keys.Enter) return;
                NickName = name.Text;
                OnObjectChanged(GH_ObjectEventType.NickNameAccepted);
                menu.Close();
                Instances.ActiveCanvas?.Refresh();
            };
            menu.Items.Add(name);
            if (this is IGH_PreviewObject pv && pv.IsPreviewCapable) Menu_AppendItem(menu, "Preview", (s, e) => { pv.Hidden = !pv.Hidden; ExpirePreview(true); }, true, !pv.Hidden);
            AppendAdditionalMenuItems(menu);
            return true;
        }
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }
        public virtual bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            writer.SetInt32("IconDisplay", (int)IconDisplayMode);
            return true;
        }
        public virtual bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            NickName = reader.GetString("NickName");
            if (reader.ItemExists("IconDisplay")) IconDisplayMode = (GH_IconDisplayMode)reader.GetInt32("IconDisplay");
            return true;
        }
        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var s = new ToolStripSeparator();
            menu.Items.Add(s);
            return s;
        }
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, null, enabled, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked) => Menu_AppendItem(menu, text, click, null, enabled, @checked);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text, icon) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }
    }

    /// <summary>An object that takes part in solutions.</summary>
    public abstract partial class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<(GH_RuntimeMessageLevel, string)> _messages = new List<(GH_RuntimeMessageLevel, string)>();
        protected GH_ActiveObject() { }
        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }
        public bool Locked { get; set; }
        public GH_SolutionPhase Phase { get; set; } = GH_SolutionPhase.Blank;
        public bool Expired => Phase == GH_SolutionPhase.Blank;
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => _messages.Where(m => m.Item1 == level).Select(m => m.Item2).ToList();
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => _messages.Add((level, text));
        public void ClearRuntimeMessages() => _messages.Clear();
        public virtual void ClearData() { ClearRuntimeMessages(); Phase = GH_SolutionPhase.Blank; }
        /// <summary>
        /// Both do nothing in this stub; in Grasshopper, CollectData gathers the object's input
        /// data and ComputeData computes its results during a solution.
        /// </summary>
        public virtual void CollectData() { }
        public virtual void ComputeData() { }
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            base.AppendMenuItems(menu);
            Menu_AppendRuntimeMessages(menu);
            return true;
        }
        /// <summary>Adds the runtime messages to a context menu (the host calls it when it builds an object's menu).</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void Menu_AppendRuntimeMessages(ToolStripDropDown menu)
        {
            foreach (var m in _messages) Menu_AppendItem(menu, m.Item2, null, false);
        }
    }

    public enum GH_SolutionPhase { Blank, Collecting, Collected, Computing, Computed, Failed }
}
