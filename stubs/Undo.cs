// Stand-in for the host (Grasshopper): undo records and the standard undo actions.
using GH_IO;
using GH_IO.Serialization;

namespace Grasshopper.Kernel.Undo
{
    public enum GH_UndoState { undo, redo }

    public interface IGH_UndoAction : GH_ISerializable
    {
        void Undo(GH_Document doc);
        void Redo(GH_Document doc);
        bool ExpiresSolution { get; }
        bool ExpiresDisplay { get; }
        GH_UndoState State { get; }
    }

    /// <summary>Base for actions that act on one object: Internal_Undo/Redo do the work.</summary>
    public abstract partial class GH_UndoAction : IGH_UndoAction
    {
        public virtual bool ExpiresSolution => false;
        public virtual bool ExpiresDisplay => true;
        public GH_UndoState State { get; private set; } = GH_UndoState.undo;
        public void Undo(GH_Document doc) { Internal_Undo(doc); State = GH_UndoState.redo; }
        public void Redo(GH_Document doc) { Internal_Redo(doc); State = GH_UndoState.undo; }
        protected abstract void Internal_Undo(GH_Document doc);
        protected abstract void Internal_Redo(GH_Document doc);
        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;
    }

    public partial class GH_UndoRecord
    {
        public GH_UndoRecord() { }
        public GH_UndoRecord(string name) { Name = name; }
        public GH_UndoRecord(string name, IGH_UndoAction action) : this(name) { AddAction(action); }
        public GH_UndoRecord(string name, IEnumerable<IGH_UndoAction> actions) : this(name) { foreach (var a in actions) AddAction(a); }
        public string Name { get; set; }
        public Guid Guid { get; } = Guid.NewGuid();
        public List<IGH_UndoAction> Actions { get; } = new List<IGH_UndoAction>();
        public int ActionCount => Actions.Count;
        public void AddAction(IGH_UndoAction action) { if (action != null) Actions.Add(action); }
        public bool ExpiresSolution => Actions.Any(a => a.ExpiresSolution);
        public void Undo(GH_Document doc) { for (int i = Actions.Count - 1; i >= 0; i--) Actions[i].Undo(doc); }
        public void Redo(GH_Document doc) { foreach (var a in Actions) a.Redo(doc); }
    }

    public partial class GH_UndoServer
    {
        private readonly GH_Document _doc;
        private readonly List<GH_UndoRecord> _undo = new List<GH_UndoRecord>();
        private readonly List<GH_UndoRecord> _redo = new List<GH_UndoRecord>();
        public GH_UndoServer(GH_Document doc) { _doc = doc; }
        public IList<string> UndoNames => _undo.Select(r => r.Name).Reverse().ToList();
        public GH_UndoRecord FirstUndoRecord => _undo.LastOrDefault();
        public void PushUndoRecord(GH_UndoRecord record)
        {
            if (record == null) return;
            _undo.Add(record);
            _redo.Clear();
            _doc.IsModified = true;
        }
        public void Undo()
        {
            if (_undo.Count == 0) return;
            var r = _undo[_undo.Count - 1];
            _undo.RemoveAt(_undo.Count - 1);
            r.Undo(_doc);
            _redo.Add(r);
            _doc.NewSolution(false);
        }
        public void Redo()
        {
            if (_redo.Count == 0) return;
            var r = _redo[_redo.Count - 1];
            _redo.RemoveAt(_redo.Count - 1);
            r.Redo(_doc);
            _undo.Add(r);
            _doc.NewSolution(false);
        }
        public void Clear() { _undo.Clear(); _redo.Clear(); }
    }

    public partial class GH_UndoUtil
    {
        private readonly GH_Document _doc;
        public GH_UndoUtil(GH_Document doc) { _doc = doc; }
        public void RecordEvent(GH_UndoRecord record) => _doc.UndoServer.PushUndoRecord(record);
    }
}

namespace Grasshopper.Kernel.Undo.Actions
{
    /// <summary>Undo removes the object that was added; redo adds it again.</summary>
    public partial class GH_AddObjectAction : GH_UndoAction
    {
        private readonly IGH_DocumentObject _obj;
        public GH_AddObjectAction(IGH_DocumentObject obj) { _obj = obj; }
        public override bool ExpiresSolution => true;
        protected override void Internal_Undo(GH_Document doc) => doc.RemoveObject(_obj, false);
        protected override void Internal_Redo(GH_Document doc) => doc.AddObject(_obj, false);
    }

    /// <summary>Undo puts a removed object back with the wires it had; redo removes it again.</summary>
    public partial class GH_RemoveObjectAction : GH_UndoAction
    {
        private readonly IGH_DocumentObject _obj;
        private readonly int _index;
        private readonly List<(IGH_Param param, List<IGH_Param> sources)> _inputs = new List<(IGH_Param, List<IGH_Param>)>();
        private readonly List<(IGH_Param param, IGH_Param recipient, int slot)> _outputs = new List<(IGH_Param, IGH_Param, int)>();
        public GH_RemoveObjectAction(IGH_DocumentObject obj)
        {
            _obj = obj;
            _index = obj.OnPingDocument()?.Objects.IndexOf(obj) ?? -1;
            foreach (var p in GH_Document.ParamsOf(obj))
            {
                _inputs.Add((p, p.Sources.ToList()));
                foreach (var r in p.Recipients) _outputs.Add((p, r, r.Sources.IndexOf(p)));
            }
        }
        public override bool ExpiresSolution => true;
        protected override void Internal_Undo(GH_Document doc)
        {
            doc.AddObject(_obj, false, _index < 0 ? doc.ObjectCount : _index);
            foreach (var (p, sources) in _inputs) foreach (var s in sources) p.AddSource(s);
            foreach (var (p, r, slot) in _outputs) r.AddSource(p, slot);
        }
        protected override void Internal_Redo(GH_Document doc) => doc.RemoveObject(_obj, false);
    }

    /// <summary>Records the sources of a param; undo and redo swap the recorded and the current wires.</summary>
    public partial class GH_WireAction : GH_UndoAction
    {
        private readonly IGH_Param _param;
        private List<IGH_Param> _sources;
        public GH_WireAction(IGH_Param param) { _param = param; _sources = param.Sources.ToList(); }
        public override bool ExpiresSolution => true;
        private void Swap()
        {
            var current = _param.Sources.ToList();
            _param.RemoveAllSources();
            foreach (var s in _sources) _param.AddSource(s);
            _sources = current;
        }
        protected override void Internal_Undo(GH_Document doc) => Swap();
        protected override void Internal_Redo(GH_Document doc) => Swap();
    }

    /// <summary>Records an object's pivot; undo and redo swap the recorded and the current pivot.</summary>
    public partial class GH_PivotAction : GH_UndoAction
    {
        private readonly IGH_DocumentObject _obj;
        private PointF _pivot;
        public GH_PivotAction(IGH_DocumentObject obj) { _obj = obj; _pivot = obj.Attributes.Pivot; }
        private void Swap() { var p = _obj.Attributes.Pivot; _obj.Attributes.Pivot = _pivot; _pivot = p; _obj.Attributes.ExpireLayout(); }
        protected override void Internal_Undo(GH_Document doc) => Swap();
        protected override void Internal_Redo(GH_Document doc) => Swap();
    }

    /// <summary>Records an object's whole state (through Write/Read); undo and redo swap it with the current state.</summary>
    public partial class GH_GenericObjectAction : GH_UndoAction
    {
        private readonly IGH_DocumentObject _obj;
        private GH_Chunk _state;
        public GH_GenericObjectAction(IGH_DocumentObject obj) { _obj = obj; _state = Capture(); }
        public override bool ExpiresSolution => true;
        private GH_Chunk Capture() { var c = new GH_Chunk("state"); _obj.Write(c); return c; }
        private void Swap() { var now = Capture(); _obj.Read(_state); _state = now; _obj.Attributes?.ExpireLayout(); }
        protected override void Internal_Undo(GH_Document doc) => Swap();
        protected override void Internal_Redo(GH_Document doc) => Swap();
    }

    /// <summary>Records a param's wire display; undo and redo swap it.</summary>
    public partial class GH_WireDisplayAction : GH_UndoAction
    {
        private readonly IGH_Param _param;
        private GH_ParamWireDisplay _display;
        public GH_WireDisplayAction(IGH_Param param) { _param = param; _display = param.WireDisplay; }
        private void Swap() { var d = _param.WireDisplay; _param.WireDisplay = _display; _display = d; }
        protected override void Internal_Undo(GH_Document doc) => Swap();
        protected override void Internal_Redo(GH_Document doc) => Swap();
    }
}
