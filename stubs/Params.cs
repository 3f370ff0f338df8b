// Stand-in for the host (Grasshopper): parameters, components and the data they hand along wires.
using System.Collections;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Param : IGH_ActiveObject
    {
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        int SourceCount { get; }
        GH_ParamKind Kind { get; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        GH_ParamWireDisplay WireDisplay { get; set; }
        GH_DataMapping DataMapping { get; set; }
        bool Simplify { get; set; }
        bool Reverse { get; set; }
        Type Type { get; }
        string TypeName { get; }
        GH_ParamData DataType { get; }
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        void AddSource(IGH_Param source);
        void AddSource(IGH_Param source, int index);
        void RemoveSource(IGH_Param source);
        void RemoveSource(Guid source);
        void RemoveAllSources();
        bool AddVolatileData(GH_Path path, int index, object data);
    }

    /// <summary>A parameter: holds sources, recipients and the data of the last solution.</summary>
    public abstract partial class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ParamRecipients where T : class, IGH_Goo
    {
        List<IGH_Param> IGH_ParamRecipients.RecipientList => m_recipients;
        protected GH_Param(GH_InstanceDescription tag) : base(tag.Name, tag.NickName, tag.Description, tag.Category, tag.SubCategory) { }
        protected GH_Param(GH_InstanceDescription tag, GH_ParamAccess access) : this(tag) { Access = access; }
        protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subCategory) { Access = access; }
        internal readonly List<IGH_Param> m_sources = new List<IGH_Param>();
        internal readonly List<IGH_Param> m_recipients = new List<IGH_Param>();
        public IList<IGH_Param> Sources => m_sources;
        public IList<IGH_Param> Recipients => m_recipients;
        public int SourceCount => m_sources.Count;
        public GH_ParamKind Kind
        {
            get
            {
                if (Attributes?.Parent?.DocObject is IGH_Component c)
                    return c.Params.Input.Contains(this) ? GH_ParamKind.input : GH_ParamKind.output;
                return Attributes == null ? GH_ParamKind.unknown : GH_ParamKind.floating;
            }
        }
        public virtual GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public GH_ParamWireDisplay WireDisplay { get; set; }
        public GH_DataMapping DataMapping { get; set; }
        public bool Simplify { get; set; }
        public bool Reverse { get; set; }
        public Type Type => typeof(T);
        public virtual string TypeName => typeof(T) == typeof(IGH_Goo) ? "Data" : typeof(T).Name.Replace("GH_", "");
        public virtual GH_ParamData DataType => SourceCount > 0 ? GH_ParamData.remote : GH_ParamData.@void;
        public GH_Structure<T> m_data = new GH_Structure<T>();
        public GH_Structure<T> VolatileData => m_data;
        IGH_Structure IGH_Param.VolatileData => m_data;
        public int VolatileDataCount => m_data.DataCount;
        public override void CreateAttributes() { m_attributes = new Attributes.GH_FloatingParamAttributes(this); }

        public void AddSource(IGH_Param source) => AddSource(source, m_sources.Count);
        public void AddSource(IGH_Param source, int index)
        {
            if (source == null || m_sources.Contains(source)) return;
            m_sources.Insert(Math.Max(0, Math.Min(index, m_sources.Count)), source);
            if (source is IGH_ParamRecipients r) r.RecipientList.Add(this);
            OnObjectChanged(GH_ObjectEventType.Sources);
        }
        public void RemoveSource(IGH_Param source)
        {
            if (!m_sources.Remove(source)) return;
            if (source is IGH_ParamRecipients r) r.RecipientList.Remove(this);
            OnObjectChanged(GH_ObjectEventType.Sources);
        }
        public void RemoveSource(Guid source) { var s = m_sources.FirstOrDefault(p => p.InstanceGuid == source); if (s != null) RemoveSource(s); }
        public void RemoveAllSources() { foreach (var s in m_sources.ToList()) RemoveSource(s); }

        public override void ClearData() { base.ClearData(); m_data.Clear(); }

        /// <summary>Turns any value into this parameter's data type, or null when it does not convert.</summary>
        public virtual T Convert(object value)
        {
            if (value == null) return null;
            if (value is T t) return t;
            if (typeof(T) == typeof(IGH_Goo)) return (T)GH_Convert.ToGoo(value);
            var goo = (T)Activator.CreateInstance(typeof(T));
            return goo.CastFrom(value) ? goo : null;
        }
        public bool AddVolatileData(GH_Path path, int index, object data)
        {
            var list = m_data.EnsurePath(path);
            var goo = Convert(data);
            while (list.Count <= index) list.Add(null);
            list[index] = goo;
            return goo != null || data == null;
        }

        /// <summary>Collects the data of the sources (or the persistent data) and applies the data mapping.</summary>
        public override void CollectData()
        {
            m_data.Clear();
            if (m_sources.Count > 0)
            {
                foreach (var s in m_sources)
                {
                    var tree = s.VolatileData;
                    foreach (var path in tree.Paths)
                        foreach (var item in tree.get_Branch(path))
                        {
                            var goo = Convert(item is IGH_Goo g ? g : item);
                            if (goo != null || item == null) m_data.Append(goo, path);
                            else AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {((IGH_Goo)item).TypeName} to {TypeName}");
                        }
                }
            }
            else CollectPersistentData();
            if (DataMapping != GH_DataMapping.None || Reverse)
            {
                var items = m_data.Paths.Select(p => (p, m_data.get_Branch(p).ToList())).ToList();
                m_data.Clear();
                foreach (var (path, list) in items)
                {
                    int n = 0;
                    if (Reverse) list.Reverse();
                    foreach (var item in list)
                    {
                        if (DataMapping == GH_DataMapping.Flatten) m_data.Append(item, new GH_Path(0));
                        else if (DataMapping == GH_DataMapping.Graft) m_data.Append(item, path.AppendElement(n++));
                        else m_data.Append(item, path);
                    }
                }
            }
            Phase = GH_SolutionPhase.Collected;
        }
        protected virtual void CollectPersistentData() { }
        public override void ComputeData() { Phase = GH_SolutionPhase.Computed; }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("SourceCount", m_sources.Count);
            for (int i = 0; i < m_sources.Count; i++) writer.SetGuid("Source", i, m_sources[i].InstanceGuid);
            writer.SetInt32("Mapping", (int)DataMapping);
            writer.SetInt32("WireDisplay", (int)WireDisplay);
            return true;
        }
        /// <summary>
        /// Read restores only the data mapping and the wire display. The source GUIDs that Write
        /// stores are not read back, so no wires are rebuilt from a file here. Grasshopper's
        /// parameter reads its saved source GUIDs and reconnects to them after loading.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);
            if (reader.ItemExists("Mapping")) DataMapping = (GH_DataMapping)reader.GetInt32("Mapping");
            if (reader.ItemExists("WireDisplay")) WireDisplay = (GH_ParamWireDisplay)reader.GetInt32("WireDisplay");
            return true;
        }
    }

    /// <summary>Gives access to the recipient list that AddSource keeps in step.</summary>
    internal interface IGH_ParamRecipients { List<IGH_Param> RecipientList { get; } }

    /// <summary>A parameter that can hold its own (internalised) data.</summary>
    public abstract partial class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        protected GH_PersistentParam(GH_InstanceDescription tag) : base(tag) { }
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory, GH_ParamAccess.item) { }
        public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();
        public override GH_ParamData DataType => SourceCount > 0 ? GH_ParamData.remote : PersistentData.IsEmpty ? GH_ParamData.@void : GH_ParamData.local;
        public void SetPersistentData(params object[] values)
        {
            PersistentData.Clear();
            foreach (var v in values) { var g = Convert(v); if (g != null) PersistentData.Append(g, new GH_Path(0)); }
        }
        protected override void CollectPersistentData()
        {
            foreach (var path in PersistentData.Paths)
                foreach (var item in PersistentData.get_Branch(path)) m_data.Append(item, path);
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            base.Write(writer);
            var items = PersistentData.FlatList().Select(g => g?.ScriptVariable()).ToList();
            writer.SetInt32("PersistentCount", items.Count);
            // Each persistent item is stored as text: it is turned into its script value,
            // converted back to this parameter's type and written with ToString, or as an empty
            // string where that gives null. Grasshopper instead writes each item through the
            // item's own serialisation.
            for (int i = 0; i < items.Count; i++) writer.SetString("Persistent", i, Convert(items[i])?.ToString() ?? "");
            return true;
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);
            if (!reader.ItemExists("PersistentCount")) return true;
            int n = reader.GetInt32("PersistentCount");
            // The stored texts go back through SetPersistentData, so an item comes back only if
            // its type casts from that text. Every item lands in path {0}, so items saved under
            // {0;1} and {2} both return under {0}.
            SetPersistentData(Enumerable.Range(0, n).Select(i => (object)reader.GetString("Persistent", i)).ToArray());
            return true;
        }
    }
}
