// Stand-in for the host (Grasshopper): the host's own special objects (slider, panel, toggle, swatch,
// relay, group, cluster, value list, merge, placeholder for a missing plug-in's component).
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Special
{
    public partial class GH_SliderBase
    {
        public decimal Minimum { get; set; } = 0m;
        public decimal Maximum { get; set; } = 1m;
        public int DecimalPlaces { get; set; } = 3;
        public decimal Value { get; set; } = 0.25m;
    }

    public partial class GH_NumberSlider : GH_Param<GH_Number>
    {
        public GH_NumberSlider() : base("Number Slider", "Slider", "Numeric slider for single values", "Params", "Input", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0002-4e5f-9a10-000000000001");
        public GH_SliderBase Slider { get; } = new GH_SliderBase();
        public decimal CurrentValue => Slider.Value;
        public bool SetSliderValue(decimal value)
        {
            Slider.Value = Math.Round(Math.Max(Slider.Minimum, Math.Min(Slider.Maximum, value)), Slider.DecimalPlaces);
            ExpireSolution(false);
            return true;
        }
        public override GH_ParamData DataType => GH_ParamData.local;
        protected override void CollectPersistentData() => m_data.Append(new GH_Number((double)CurrentValue), new GH_Path(0));
    }

    public partial class GH_NumberSliderAttributes : GH_Attributes<GH_NumberSlider> { public GH_NumberSliderAttributes(GH_NumberSlider owner) : base(owner) { } }

    public partial class GH_PanelProperties
    {
        public Color Colour { get; set; } = Color.FromArgb(255, 255, 250, 90);
        public bool Multiline { get; set; } = true;
    }

    public partial class GH_Panel : GH_Param<GH_String>
    {
        public GH_Panel() : base("Panel", "Panel", "A panel for custom notes and text values", "Params", "Input", GH_ParamAccess.list) { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0002-4e5f-9a10-000000000002");
        public string UserText { get; set; } = "";
        public GH_PanelProperties Properties { get; } = new GH_PanelProperties();
        public override GH_ParamData DataType => SourceCount > 0 ? GH_ParamData.remote : GH_ParamData.local;
        protected override void CollectPersistentData()
        {
            var lines = Properties.Multiline ? new[] { UserText } : UserText.Split('\n');
            foreach (var l in lines) m_data.Append(new GH_String(l), new GH_Path(0));
        }
        public override void CreateAttributes() { m_attributes = new Attributes.GH_ResizableAttributes<GH_Panel>(this); }
    }

    public partial class GH_BooleanToggle : GH_Param<GH_Boolean>
    {
        public GH_BooleanToggle() : base("Boolean Toggle", "Toggle", "Boolean (true/false) toggle", "Params", "Input", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0002-4e5f-9a10-000000000003");
        public bool Value { get; set; }
        public override GH_ParamData DataType => GH_ParamData.local;
        protected override void CollectPersistentData() => m_data.Append(new GH_Boolean(Value), new GH_Path(0));
    }

    public partial class GH_ColourSwatch : GH_Param<GH_Colour>
    {
        public GH_ColourSwatch() : base("Colour Swatch", "Swatch", "Colour (palette) swatch", "Params", "Input", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0002-4e5f-9a10-000000000004");
        public Color SwatchColour { get; set; } = Color.White;
        public override GH_ParamData DataType => GH_ParamData.local;
        protected override void CollectPersistentData() => m_data.Append(new GH_Colour(SwatchColour), new GH_Path(0));
    }

    public partial class GH_ValueList : GH_Param<IGH_Goo>
    {
        public GH_ValueList() : base("Value List", "List", "Provides a list of preset values to choose from", "Params", "Input", GH_ParamAccess.item) { }
        /// <summary>
        /// This stub holds no list items and no selection, unlike the host's value list, which
        /// outputs the value of the item the user has selected.
        /// </summary>
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0002-4e5f-9a10-000000000005");
    }

    public partial class GH_Relay : GH_Param<IGH_Goo>
    {
        public GH_Relay() : base("Relay", "Relay", "A wire relay object", "Params", "Util", GH_ParamAccess.tree) { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0002-4e5f-9a10-000000000006");
    }

    public partial class GH_GraphMapper : GH_Param<GH_Number>
    {
        public GH_GraphMapper() : base("Graph Mapper", "Graph", "Represents a numeric mapping function", "Params", "Input", GH_ParamAccess.item) { }
        /// <summary>
        /// This stub has no graph and maps nothing, unlike the host's graph mapper, which maps each
        /// incoming number through the graph the user draws.
        /// </summary>
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0002-4e5f-9a10-000000000007");
    }

    public partial class GH_Group : GH_DocumentObject
    {
        public GH_Group() : base("Group", "Group", "A group of Grasshopper objects", "Params", "Util") { NickName = ""; }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0002-4e5f-9a10-000000000008");
        public Color Colour { get; set; } = Color.FromArgb(150, 170, 135, 255);
        public List<Guid> ObjectIDs { get; } = new List<Guid>();
        public void AddObject(Guid id) { if (!ObjectIDs.Contains(id)) ObjectIDs.Add(id); }
        public void RemoveObject(Guid id) => ObjectIDs.Remove(id);
        /// <summary>
        /// The body is empty here because this stub caches nothing: the group's attributes
        /// recompute their bounds on each read. The host's group clears cached data in this call.
        /// </summary>
        public void ExpireCaches() { }
        /// <summary>The objects of this group and of the groups inside it.</summary>
        public List<IGH_DocumentObject> ObjectsRecursive()
        {
            var doc = OnPingDocument();
            var result = new List<IGH_DocumentObject>();
            foreach (var obj in ObjectIDs.Select(id => doc?.FindObject(id, true)).Where(o => o != null))
            {
                result.Add(obj);
                if (obj is GH_Group inner && inner != this) result.AddRange(inner.ObjectsRecursive());
            }
            return result;
        }
        public override void CreateAttributes() { m_attributes = new GH_GroupAttributes(this); }
        private class GH_GroupAttributes : GH_Attributes<GH_Group>
        {
            public GH_GroupAttributes(GH_Group owner) : base(owner) { }
            public override RectangleF Bounds
            {
                get
                {
                    var doc = Owner.OnPingDocument();
                    var boxes = Owner.ObjectIDs.Select(id => doc?.FindObject(id, true)?.Attributes?.Bounds).Where(b => b.HasValue).Select(b => b.Value).ToList();
                    if (boxes.Count == 0) return base.Bounds;
                    var r = boxes.Aggregate(RectangleF.Union);
                    r.Inflate(5, 5);
                    return r;
                }
                set => base.Bounds = value;
            }
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("Colour", Colour.ToArgb());
            writer.SetInt32("ID_Count", ObjectIDs.Count);
            for (int i = 0; i < ObjectIDs.Count; i++) writer.SetGuid("ID", i, ObjectIDs[i]);
            return true;
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);
            Colour = Color.FromArgb(reader.GetInt32("Colour"));
            int n = reader.GetInt32("ID_Count");
            ObjectIDs.Clear();
            for (int i = 0; i < n; i++) ObjectIDs.Add(reader.GetGuid("ID", i));
            return true;
        }
    }

    /// <summary>The input of a cluster, inside the cluster's document.</summary>
    public partial class GH_ClusterInputHook : GH_Param<IGH_Goo>
    {
        public GH_ClusterInputHook() : base("Cluster Input", "Input", "Represents a cluster input parameter", "Params", "Util", GH_ParamAccess.tree) { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0002-4e5f-9a10-000000000009");
        internal IGH_Param Outer;
        protected override void CollectPersistentData()
        {
            if (Outer == null) return;
            var tree = Outer.VolatileData;
            foreach (var path in tree.Paths) foreach (var item in tree.get_Branch(path)) m_data.Append(item as IGH_Goo, path);
        }
    }

    /// <summary>The output of a cluster, inside the cluster's document.</summary>
    public partial class GH_ClusterOutputHook : GH_Param<IGH_Goo>
    {
        public GH_ClusterOutputHook() : base("Cluster Output", "Output", "Represents a cluster output parameter", "Params", "Util", GH_ParamAccess.tree) { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0002-4e5f-9a10-00000000000a");
    }

    /// <summary>A component whose content is a nested document: each input hook feeds the inner solution,
    /// each output hook gives an output.</summary>
    public partial class GH_Cluster : GH_Component, IGH_DocumentOwner
    {
        public GH_Cluster() : base("Cluster", "Cluster", "Contains a cluster of Grasshopper components", "Params", "Util") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0002-4e5f-9a10-00000000000b");
        public GH_Document Document { get; private set; }
        protected override void RegisterInputParams(GH_InputParamManager pManager) { }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }
        public void CreateFromDocument(GH_Document document)
        {
            foreach (var p in Params.AllParams().ToList()) Params.UnregisterParameter(p);
            Document = document;
            document.Owner = this;
            foreach (var hook in document.Objects.OfType<GH_ClusterInputHook>().OrderBy(h => h.Attributes?.Pivot.Y ?? 0))
            {
                var p = new Param_GenericObject { Name = hook.NickName, NickName = hook.NickName, Access = GH_ParamAccess.tree, Optional = true };
                hook.Outer = p;
                Params.RegisterInputParam(p);
            }
            foreach (var hook in document.Objects.OfType<GH_ClusterOutputHook>().OrderBy(h => h.Attributes?.Pivot.Y ?? 0))
                Params.RegisterOutputParam(new Param_GenericObject { Name = hook.NickName, NickName = hook.NickName, Access = GH_ParamAccess.tree });
            Params.OnParametersChanged();
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (Document == null) return;
            Document.NewSolution(true);
            var outputs = Document.Objects.OfType<GH_ClusterOutputHook>().OrderBy(h => h.Attributes?.Pivot.Y ?? 0).ToList();
            for (int i = 0; i < outputs.Count && i < Params.Output.Count; i++) DA.SetDataTree(i, outputs[i].VolatileData);
        }
    }

    /// <summary>Merge: joins the streams of its (variable) inputs into one.</summary>
    public partial class GH_MergeComponent : GH_Component, IGH_VariableParameterComponent
    {
        public GH_MergeComponent() : base("Merge", "Merge", "Merge a bunch of data streams", "Sets", "Tree") { }
        public override Guid ComponentGuid => new Guid("3cadddef-1e2b-4c09-9390-0e8f78f7609f");
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Data 1", "D1", "Data stream 1", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Data 2", "D2", "Data stream 2", GH_ParamAccess.tree);
            pManager[0].Optional = true; pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Result", "R", "Result of merge", GH_ParamAccess.tree);
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var result = new GH_Structure<IGH_Goo>();
            for (int i = 0; i < Params.Input.Count; i++)
            {
                DA.GetDataTree(i, out GH_Structure<IGH_Goo> tree);
                foreach (var path in tree.Paths) result.AppendRange(tree.get_Branch(path), path);
            }
            DA.SetDataTree(0, result);
        }
        public bool CanInsertParameter(GH_ParameterSide side, int index) => side == GH_ParameterSide.Input;
        public bool CanRemoveParameter(GH_ParameterSide side, int index) => side == GH_ParameterSide.Input && Params.Input.Count > 1;
        public IGH_Param CreateParameter(GH_ParameterSide side, int index) => new Param_GenericObject { Access = GH_ParamAccess.tree, Optional = true };
        public bool DestroyParameter(GH_ParameterSide side, int index) => true;
        public void VariableParameterMaintenance()
        {
            for (int i = 0; i < Params.Input.Count; i++)
            {
                Params.Input[i].Name = $"Data {i + 1}";
                Params.Input[i].NickName = $"D{i + 1}";
                Params.Input[i].Access = GH_ParamAccess.tree;
                Params.Input[i].Optional = true;
            }
        }
    }

    /// <summary>Stands in a document for an object whose plug-in is not loaded: it keeps the object's
    /// component id, name, and its inputs and outputs so that wires survive.</summary>
    public partial class GH_PlaceholderComponent : GH_Component
    {
        private readonly Guid _componentGuid;
        public GH_PlaceholderComponent(Guid componentGuid, string name, int inputs, int outputs)
            : base(name, name, "Placeholder for a missing component", "Params", "Util")
        {
            _componentGuid = componentGuid;
            for (int i = 0; i < inputs; i++) Params.RegisterInputParam(new Param_GenericObject { Name = $"Input {i}", NickName = $"I{i}", Optional = true });
            for (int i = 0; i < outputs; i++) Params.RegisterOutputParam(new Param_GenericObject { Name = $"Output {i}", NickName = $"O{i}" });
        }
        public override Guid ComponentGuid => _componentGuid;
        protected override void RegisterInputParams(GH_InputParamManager pManager) { }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }
        protected override void SolveInstance(IGH_DataAccess DA) => AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The plug-in of this component is not loaded");
    }
}
