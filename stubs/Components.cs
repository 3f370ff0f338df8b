// Stand-in for the host (Grasshopper): components, their parameter managers and data access.
using System.Collections;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Component : IGH_ActiveObject, IGH_PreviewObject
    {
        GH_ComponentParamServer Params { get; }
        string Message { get; set; }
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    public partial class GH_ComponentParamServer : IEnumerable<IGH_Param>
    {
        public IEnumerator<IGH_Param> GetEnumerator() => AllParams().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        private readonly IGH_Component _owner;
        public GH_ComponentParamServer(IGH_Component owner) { _owner = owner; }
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
        public IEnumerable<IGH_Param> AllParams() => Input.Concat(Output);
        public bool RegisterInputParam(IGH_Param p) => RegisterInputParam(p, Input.Count);
        public bool RegisterInputParam(IGH_Param p, int index) { Input.Insert(Math.Min(index, Input.Count), p); Attach(p); return true; }
        public bool RegisterOutputParam(IGH_Param p) => RegisterOutputParam(p, Output.Count);
        public bool RegisterOutputParam(IGH_Param p, int index) { Output.Insert(Math.Min(index, Output.Count), p); Attach(p); return true; }
        private void Attach(IGH_Param p)
        {
            if (p.Attributes == null) p.CreateAttributes();
            p.Attributes.Parent = _owner.Attributes;
            if (p is GH_DocumentObject d && _owner is GH_DocumentObject o) d.m_document = o.m_document;
        }
        public bool UnregisterParameter(IGH_Param p) => UnregisterParameter(p, true);
        public bool UnregisterParameter(IGH_Param p, bool isolate)
        {
            if (isolate)
            {
                p.RemoveAllSources();
                foreach (var r in p.Recipients.ToList()) r.RemoveSource(p);
            }
            return Input.Remove(p) | Output.Remove(p);
        }
        public void OnParametersChanged()
        {
            foreach (var p in AllParams()) Attach(p);
            _owner.Attributes?.ExpireLayout();
        }
    }

    public abstract partial class GH_ParamManager
    {
        protected readonly List<IGH_Param> m_list;
        protected readonly GH_Component m_owner;
        protected GH_ParamManager(GH_Component owner, List<IGH_Param> list) { m_owner = owner; m_list = list; }
        public IGH_Param this[int index] => m_list[index];
        protected int Add(IGH_Param p, string name, string nickname, string description, GH_ParamAccess access)
        {
            p.Name = name; p.NickName = nickname; p.Description = description; p.Access = access;
            m_list.Add(p);
            return m_list.Count - 1;
        }
        public int AddParameter(IGH_Param p) { m_list.Add(p); return m_list.Count - 1; }
        public int AddParameter(IGH_Param p, string name, string nickname, string description, GH_ParamAccess access) => Add(p, name, nickname, description, access);
        private int AddP<P, G>(string name, string nickname, string description, GH_ParamAccess access, object[] defaults) where P : GH_PersistentParam<G>, new() where G : class, IGH_Goo
        {
            var p = new P();
            if (defaults != null && defaults.Length > 0) p.SetPersistentData(defaults);
            return Add(p, name, nickname, description, access);
        }
        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => AddP<Param_GenericObject, IGH_Goo>(name, nickname, description, access, null);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => AddP<Param_Number, GH_Number>(name, nickname, description, access, null);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => AddP<Param_Number, GH_Number>(name, nickname, description, access, new object[] { @default });
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => AddP<Param_Integer, GH_Integer>(name, nickname, description, access, null);
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => AddP<Param_Integer, GH_Integer>(name, nickname, description, access, new object[] { @default });
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => AddP<Param_Boolean, GH_Boolean>(name, nickname, description, access, null);
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => AddP<Param_Boolean, GH_Boolean>(name, nickname, description, access, new object[] { @default });
        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => AddP<Param_String, GH_String>(name, nickname, description, access, null);
        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => AddP<Param_String, GH_String>(name, nickname, description, access, new object[] { @default });
        public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => AddP<Param_Colour, GH_Colour>(name, nickname, description, access, null);
        public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, Color @default) => AddP<Param_Colour, GH_Colour>(name, nickname, description, access, new object[] { @default });
        public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => AddP<Param_Point, GH_Point>(name, nickname, description, access, null);
        public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access) => AddP<Param_Interval, GH_Interval>(name, nickname, description, access, null);
        public int AddRectangleParameter(string name, string nickname, string description, GH_ParamAccess access) => AddP<Param_Rectangle, GH_Rectangle>(name, nickname, description, access, null);
        public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => AddP<Param_Mesh, GH_Mesh>(name, nickname, description, access, null);
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
    }

    /// <summary>A component: registers its params and solves once per iteration of its item-access inputs.</summary>
    public abstract partial class GH_Component : GH_ActiveObject, IGH_Component
    {
        public partial class GH_InputParamManager : GH_ParamManager { public GH_InputParamManager(GH_Component owner) : base(owner, owner.Params.Input) { } }
        public partial class GH_OutputParamManager : GH_ParamManager { public GH_OutputParamManager(GH_Component owner) : base(owner, owner.Params.Output) { } }
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            PostConstructor();
        }
        private void PostConstructor()
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }
        public GH_ComponentParamServer Params { get; }
        public string Message { get; set; }
        public bool Hidden { get; set; }
        public virtual bool IsPreviewCapable => Params.Output.Any(p => p is IGH_PreviewObject { IsPreviewCapable: true });
        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }
        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void RemovedFromDocument(GH_Document document) { }
        public override void CreateAttributes() { m_attributes = new Attributes.GH_ComponentAttributes(this); }

        public override void ClearData()
        {
            base.ClearData();
            foreach (var p in Params.AllParams()) p.ClearData();
        }
        public override void CollectData()
        {
            foreach (var p in Params.Input) p.CollectData();
            Phase = GH_SolutionPhase.Collected;
        }
        public override void ComputeData()
        {
            foreach (var p in Params.Output) p.ClearData();
            var items = Params.Input.Where(p => p.Access == GH_ParamAccess.item).ToList();
            // Iterations here are the largest flat item count among item-access inputs, and
            // branches are ignored. Grasshopper instead matches data branch by branch across its
            // inputs.
            int iterations = items.Count == 0 ? 1 : Math.Max(1, items.Max(p => p.VolatileDataCount));
            if (items.Any(p => p.VolatileDataCount == 0 && !p.Optional)) iterations = 0;
            foreach (var p in Params.Input.Where(p => !p.Optional && p.VolatileDataCount == 0))
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {p.NickName} failed to collect data");
            BeforeSolveInstance();
            var da = new GH_DataAccess(this, iterations);
            for (int i = 0; i < iterations; i++)
            {
                da.Iteration = i;
                try { SolveInstance(da); }
                catch (Exception ex) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + (ex.InnerException ?? ex).Message); }
            }
            AfterSolveInstance();
            foreach (var p in Params.Output) if (p is GH_ActiveObject a) a.Phase = GH_SolutionPhase.Computed;
            Phase = GH_SolutionPhase.Computed;
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            base.Write(writer);
            for (int i = 0; i < Params.Input.Count; i++) Params.Input[i].Write(writer.CreateChunk("param_input", i));
            for (int i = 0; i < Params.Output.Count; i++) Params.Output[i].Write(writer.CreateChunk("param_output", i));
            return true;
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);
            for (int i = 0; i < Params.Input.Count; i++) { var c = reader.FindChunk("param_input", i); if (c != null) Params.Input[i].Read(c); }
            for (int i = 0; i < Params.Output.Count; i++) { var c = reader.FindChunk("param_output", i); if (c != null) Params.Output[i].Read(c); }
            return true;
        }
    }

    /// <summary>Data access for one component iteration: item access takes the iteration's item (the last one once a list runs out).</summary>
    internal partial class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _owner;
        private readonly int _iterations;
        public GH_DataAccess(GH_Component owner, int iterations) { _owner = owner; _iterations = iterations; }
        public int Iteration { get; set; }

        public static bool Cast<T>(object item, out T value)
        {
            value = default;
            if (item == null) return false;
            if (item is T t) { value = t; return true; }
            if (item is IGH_Goo goo)
            {
                if (goo.CastTo(out value)) return true;
                var raw = goo.ScriptVariable();
                if (raw is T r) { value = r; return true; }
                if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && !typeof(T).IsInterface && !typeof(T).IsAbstract)
                {
                    var target = (IGH_Goo)Activator.CreateInstance(typeof(T));
                    if (target.CastFrom(goo)) { value = (T)target; return true; }
                }
                if (typeof(T) == typeof(string)) { value = (T)(object)goo.ToString(); return true; }
            }
            return false;
        }
        /// <summary>
        /// Data is flattened over all branches here, so GetData and GetDataList see one list even
        /// where Grasshopper would see separate branches.
        /// </summary>
        private IList<object> Flat(int index) => ((IEnumerable)_owner.Params.Input[index].VolatileData.AllData(false)).Cast<object>().ToList();

        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= _owner.Params.Input.Count) return false;
            var data = Flat(index);
            if (data.Count == 0) return false;
            var item = data[Math.Min(Iteration, data.Count - 1)];
            if (!Cast(item, out T value)) return false;
            destination = value;
            return true;
        }
        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= _owner.Params.Input.Count) return false;
            var data = Flat(index);
            foreach (var item in data)
                if (Cast(item, out T value)) list.Add(value);
            return data.Count > 0;
        }
        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            if (index < 0 || index >= _owner.Params.Input.Count) return false;
            var src = _owner.Params.Input[index].VolatileData;
            foreach (var path in src.Paths)
                foreach (var item in src.get_Branch(path))
                    if (Cast(item, out T v)) tree.Append(v, path);
            return true;
        }
        private GH_Path OutPath => new GH_Path(_iterations > 1 ? Iteration : 0);
        private IGH_Param Out(int index) => index >= 0 && index < _owner.Params.Output.Count ? _owner.Params.Output[index] : null;
        public bool SetData(int index, object data)
        {
            var p = Out(index);
            if (p == null) return false;
            var path = new GH_Path(0);
            var list = p.VolatileData.get_Branch(path);
            return p.AddVolatileData(path, list?.Count ?? 0, data);
        }
        public bool SetDataList(int index, IEnumerable data)
        {
            var p = Out(index);
            if (p == null) return false;
            int i = 0;
            foreach (var item in data) p.AddVolatileData(OutPath, i++, item);
            if (i == 0) p.AddVolatileData(OutPath, 0, null);
            return true;
        }
        public bool SetDataTree(int index, IGH_Structure tree)
        {
            var p = Out(index);
            if (p == null) return false;
            foreach (var path in tree.Paths)
            {
                int i = 0;
                foreach (var item in tree.get_Branch(path)) p.AddVolatileData(path, i++, item);
            }
            return true;
        }
    }

    public static partial class GH_Convert
    {
        public static IGH_Goo ToGoo(object value)
        {
            switch (value)
            {
                case null: return null;
                case IGH_Goo g: return g;
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case decimal m: return new GH_Number((double)m);
                case int i: return new GH_Integer(i);
                case string s: return new GH_String(s);
                case bool b: return new GH_Boolean(b);
                case Color c: return new GH_Colour(c);
                case Rhino.Geometry.Point3d p: return new GH_Point(p);
                case Rhino.Geometry.Vector3d v: return new GH_Vector(v);
                case Rhino.Geometry.Interval iv: return new GH_Interval(iv);
                case Rhino.Geometry.Rectangle3d r: return new GH_Rectangle(r);
                case Rhino.Geometry.Plane pl: return new GH_Plane(pl);
                case Rhino.Geometry.Line l: return new GH_Line(l);
                case Rhino.Geometry.Mesh mesh: return new GH_Mesh(mesh);
                case Rhino.Geometry.Curve crv: return new GH_Curve(crv);
                case Rhino.Geometry.Brep brep: return new GH_Brep(brep);
                default: return new GH_ObjectWrapper(value);
            }
        }
        public static Rectangle ToRectangle(RectangleF r) => Rectangle.Round(r);
    }
}

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>Lays out a component with its inputs left and outputs right, 20 units a row, each port's pivot in its box's centre.</summary>
    public partial class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        public GH_ComponentAttributes(IGH_Component owner) : base(owner)
        {
            foreach (var p in owner.Params.AllParams()) { if (p.Attributes == null) p.CreateAttributes(); p.Attributes.Parent = this; }
        }
        public override bool HasInputGrip => false;
        public override bool HasOutputGrip => false;
        public override void ExpireLayout() { foreach (var p in Owner.Params.AllParams()) p.Attributes?.ExpireLayout(); }
        protected override void Layout()
        {
            // Sizes are fixed here, 80 units wide and 20 per row, whereas Grasshopper's layout
            // measures the names and icon.
            int rows = Math.Max(1, Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
            var box = new RectangleF(Pivot.X - 40, Pivot.Y - rows * 10, 80, rows * 20);
            for (int i = 0; i < Owner.Params.Input.Count; i++)
            {
                var a = Owner.Params.Input[i].Attributes;
                a.Pivot = new PointF(box.Left + 15, box.Top + i * 20 + 10);
                a.Bounds = new RectangleF(box.Left, box.Top + i * 20, 30, 20);
            }
            for (int i = 0; i < Owner.Params.Output.Count; i++)
            {
                var a = Owner.Params.Output[i].Attributes;
                a.Pivot = new PointF(box.Right - 15, box.Top + i * 20 + 10);
                a.Bounds = new RectangleF(box.Right - 30, box.Top + i * 20, 30, 20);
            }
            Bounds = box;
        }
        /// <summary>
        /// Setting Pivot here lays out the component at once; in Grasshopper, layout runs
        /// separately when the attributes are laid out.
        /// </summary>
        public override PointF Pivot { get => base.Pivot; set { base.Pivot = value; Layout(); } }
    }

    public partial class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }
        /// <summary>
        /// A floating param here always gets a fixed 50 by 20 box, whereas Grasshopper sizes it to
        /// its name.
        /// </summary>
        public override PointF Pivot { get => base.Pivot; set { base.Pivot = value; if (Parent == null) Bounds = new RectangleF(value.X - 25, value.Y - 10, 50, 20); } }
    }

    public partial class GH_ResizableAttributes<T> : GH_Attributes<T> where T : IGH_DocumentObject
    {
        public GH_ResizableAttributes(T owner) : base(owner) { }
        protected virtual Padding SizingBorders => new Padding(4);
        protected virtual Size MinimumSize => new Size(20, 20);
    }
}
