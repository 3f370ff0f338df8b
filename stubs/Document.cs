// Stand-in for the host (Grasshopper): documents, solutions, the document server and document IO.
using GH_IO.Serialization;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;

namespace Grasshopper.Kernel
{
    public partial class GH_DocObjectEventArgs : EventArgs
    {
        public GH_DocObjectEventArgs(GH_Document doc, IEnumerable<IGH_DocumentObject> objects) { Document = doc; Objects = objects.ToList(); }
        public GH_Document Document { get; }
        public IList<IGH_DocumentObject> Objects { get; }
        public int ObjectCount => Objects.Count;
    }

    public partial class GH_SolutionEventArgs : EventArgs
    {
        public GH_SolutionEventArgs(GH_Document doc) { Document = doc; }
        public GH_Document Document { get; }
    }

    /// <summary>A document: holds objects, runs solutions in wire order and keeps undo records.</summary>
    public partial class GH_Document
    {
        internal List<IGH_DocumentObject> m_objects = new List<IGH_DocumentObject>();
        private readonly List<(int delay, GH_ScheduleDelegate callback)> _scheduled = new List<(int, GH_ScheduleDelegate)>();
        private volatile bool _abort;
        private bool _solving;

        public GH_Document() { UndoServer = new GH_UndoServer(this); UndoUtil = new GH_UndoUtil(this); }
        public IList<IGH_DocumentObject> Objects => m_objects;
        public int ObjectCount => m_objects.Count;
        public string FilePath { get; set; }
        public string DisplayName => FilePath == null ? "unnamed" : Path.GetFileNameWithoutExtension(FilePath);
        public bool IsModified { get; set; }
        public bool Nested { get; set; }
        public IGH_DocumentOwner Owner { get; set; }
        public bool Enabled { get; set; } = true;
        public GH_UndoServer UndoServer { get; }
        public GH_UndoUtil UndoUtil { get; }
        public GH_ProcessStep SolutionState { get; private set; } = GH_ProcessStep.PostProcess;

        public event EventHandler<GH_DocObjectEventArgs> ObjectsAdded;
        public event EventHandler<GH_DocObjectEventArgs> ObjectsDeleted;
        public event EventHandler<GH_SolutionEventArgs> SolutionStart;
        public event EventHandler<GH_SolutionEventArgs> SolutionEnd;

        public bool AddObject(IGH_DocumentObject obj, bool update) => AddObject(obj, update, m_objects.Count);
        public bool AddObject(IGH_DocumentObject obj, bool update, int index)
        {
            if (obj == null || m_objects.Contains(obj)) return false;
            if (obj.Attributes == null) obj.CreateAttributes();
            obj.Attributes.PerformLayout();
            Attach(obj, this);
            m_objects.Insert(Math.Max(0, Math.Min(index, m_objects.Count)), obj);
            ReviveWires(new[] { obj });
            if (obj is GH_Component c) c.AddedToDocument(this);
            IsModified = true;
            ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(this, new[] { obj }));
            if (update) NewSolution(false);
            return true;
        }
        private static void Attach(IGH_DocumentObject obj, GH_Document doc)
        {
            if (obj is GH_DocumentObject d) d.m_document = doc;
            if (obj is IGH_Component c) foreach (var p in c.Params.AllParams()) Attach(p, doc);
        }
        public bool RemoveObject(IGH_DocumentObject obj, bool update) => RemoveObjects(new[] { obj }, update);
        public bool RemoveObjects(IEnumerable<IGH_DocumentObject> objs, bool update)
        {
            var removed = objs.Where(o => m_objects.Remove(o)).ToList();
            KeepWires(removed);
            foreach (var obj in removed)
            {
                foreach (var p in ParamsOf(obj))
                {
                    p.RemoveAllSources();
                    foreach (var r in p.Recipients.ToList()) r.RemoveSource(p);
                }
                foreach (var g in m_objects.OfType<GH_Group>()) g.RemoveObject(obj.InstanceGuid);
                if (obj is GH_Component c) c.RemovedFromDocument(this);
                if (obj is GH_DocumentObject d) d.m_document = null;
            }
            if (removed.Count == 0) return false;
            IsModified = true;
            ObjectsDeleted?.Invoke(this, new GH_DocObjectEventArgs(this, removed));
            if (update) NewSolution(false);
            return true;
        }
        internal static IEnumerable<IGH_Param> ParamsOf(IGH_DocumentObject obj) =>
            obj is IGH_Param p ? new[] { p } : obj is IGH_Component c ? c.Params.AllParams() : Enumerable.Empty<IGH_Param>();

        public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly)
        {
            foreach (var o in m_objects)
            {
                if (o.InstanceGuid == id) return o;
                if (!topLevelOnly) foreach (var p in ParamsOf(o)) if (p.InstanceGuid == id) return p;
            }
            return null;
        }
        public IGH_Attributes FindAttribute(PointF point, bool topLevelOnly)
        {
            for (int i = m_objects.Count - 1; i >= 0; i--)
            {
                var a = m_objects[i].Attributes;
                if (a == null || m_objects[i] is GH_Group) continue;
                if (!topLevelOnly && m_objects[i] is IGH_Component c)
                    foreach (var p in c.Params.AllParams()) if (p.Attributes.IsPickRegion(point)) return p.Attributes;
                if (a.IsPickRegion(point)) return a;
            }
            return null;
        }

        public List<IGH_DocumentObject> SelectedObjects() => m_objects.Where(o => o.Attributes != null && o.Attributes.Selected).ToList();
        public void SelectAll() { foreach (var o in m_objects) if (o.Attributes != null) o.Attributes.Selected = true; }
        public void DeselectAll() { foreach (var o in m_objects) if (o.Attributes != null) o.Attributes.Selected = false; }
        public void DestroyAttributeCache() { foreach (var o in m_objects) o.Attributes?.ExpireLayout(); }
        public void TranslateObjects(Size offset, bool selectedOnly)
        {
            foreach (var o in m_objects.Where(o => !selectedOnly || o.Attributes.Selected))
                o.Attributes.Pivot = new PointF(o.Attributes.Pivot.X + offset.Width, o.Attributes.Pivot.Y + offset.Height);
        }
        public void MutateAllIds()
        {
            var map = new Dictionary<Guid, Guid>();
            foreach (var o in m_objects)
                foreach (var x in new[] { o }.Concat(ParamsOf(o).Where(p => p != o)))
                {
                    var old = x.InstanceGuid;
                    x.NewInstanceGuid();
                    map[old] = x.InstanceGuid;
                }
            foreach (var g in m_objects.OfType<GH_Group>())
            {
                var ids = g.ObjectIDs.Select(id => map.TryGetValue(id, out var n) ? n : id).ToList();
                g.ObjectIDs.Clear(); g.ObjectIDs.AddRange(ids);
            }
        }
        /// <summary>Adds every object of another document to this one (the other keeps its list, so it can be merged again).</summary>
        public void MergeDocument(GH_Document other)
        {
            var objs = other.m_objects.Where(o => !m_objects.Contains(o)).ToList();
            foreach (var o in objs) { Attach(o, this); m_objects.Add(o); }
            ReviveWires(objs);
            IsModified = true;
            ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(this, objs));
        }

        internal void ExpireObject(IGH_DocumentObject obj)
        {
            var todo = new Queue<IGH_DocumentObject>(new[] { obj });
            var seen = new HashSet<IGH_DocumentObject>();
            while (todo.Count > 0)
            {
                var o = todo.Dequeue();
                if (!seen.Add(o)) continue;
                var top = o.Attributes?.GetTopLevel?.DocObject ?? o;
                if (top is GH_ActiveObject a) a.Phase = GH_SolutionPhase.Blank;
                foreach (var p in ParamsOf(top))
                {
                    if (p is GH_ActiveObject pa) pa.Phase = GH_SolutionPhase.Blank;
                    if (p.Kind != GH_ParamKind.input) foreach (var r in p.Recipients) todo.Enqueue(r);
                }
            }
        }

        /// <summary>Runs the callback and then a solution, on the UI thread next (once a running solution has ended); the delay is not waited.</summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            lock (_scheduled) _scheduled.Add((delay, callback));
            Rhino.RhinoApp.InvokeOnUiThread((Action)RunScheduled);
        }
        private void RunScheduled()
        {
            if (_solving) return;
            List<(int delay, GH_ScheduleDelegate callback)> list;
            lock (_scheduled) { list = _scheduled.ToList(); _scheduled.Clear(); }
            if (list.Count == 0) return;
            foreach (var (_, cb) in list) cb?.Invoke(this);
            NewSolution(false);
        }

        public void RequestAbortSolution() => _abort = true;

        /// <summary>Solves every expired active object in wire order (sources first); asked for during a solution, runs once it ends.</summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (_solving) { lock (_scheduled) _scheduled.Add((0, null)); return; }
            if (!Enabled) return;
            _solving = true;
            _abort = false;
            try
            {
                SolutionState = GH_ProcessStep.PreProcess;
                SolutionStart?.Invoke(this, new GH_SolutionEventArgs(this));
                if (expireAllObjects)
                    foreach (var o in m_objects.OfType<IGH_ActiveObject>()) o.ClearData();
                SolutionState = GH_ProcessStep.Process;
                var done = new HashSet<IGH_DocumentObject>();
                foreach (var o in m_objects.ToList())
                {
                    if (_abort) break;
                    Solve(o, done, new HashSet<IGH_DocumentObject>());
                }
                if (_abort)
                    foreach (var o in m_objects.OfType<GH_ActiveObject>().Where(o => o.Phase != GH_SolutionPhase.Computed))
                        o.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Solution aborted");
            }
            finally
            {
                SolutionState = GH_ProcessStep.PostProcess;
                _solving = false;
            }
            SolutionEnd?.Invoke(this, new GH_SolutionEventArgs(this));
            Instances.ActiveCanvas?.Refresh();
            Rhino.RhinoDoc.ActiveDoc?.Views.Redraw();
            RunScheduled();
        }
        private void Solve(IGH_DocumentObject obj, HashSet<IGH_DocumentObject> done, HashSet<IGH_DocumentObject> path)
        {
            if (_abort || done.Contains(obj) || !path.Add(obj)) return;
            if (obj is IGH_ActiveObject active && m_objects.Contains(obj))
            {
                var inputs = obj is IGH_Component c ? c.Params.Input : obj is IGH_Param p ? new List<IGH_Param> { p } : new List<IGH_Param>();
                foreach (var input in inputs)
                    foreach (var s in input.Sources)
                        Solve(s.Attributes?.GetTopLevel?.DocObject ?? s, done, path);
                if (_abort) return;
                if (active.Expired && !active.Locked)
                {
                    active.ClearRuntimeMessages();
                    active.CollectData();
                    active.ComputeData();
                }
            }
            done.Add(obj);
        }

        public void Undo() => UndoServer.Undo();
        public void Redo() => UndoServer.Redo();

        /// <summary>Writes every object (with its params' ids and wires) to an archive chunk.</summary>
        public bool Write(GH_IWriter writer)
        {
            writer.SetInt32("ObjectCount", m_objects.Count);
            for (int i = 0; i < m_objects.Count; i++)
            {
                var o = m_objects[i];
                var chunk = writer.CreateChunk("Object", i);
                chunk.SetGuid("GUID", o.ComponentGuid);
                chunk.SetGuid("InstanceGuid", o.InstanceGuid);
                chunk.SetString("TypeName", o.Name);
                chunk.SetDouble("PivotX", o.Attributes?.Pivot.X ?? 0);
                chunk.SetDouble("PivotY", o.Attributes?.Pivot.Y ?? 0);
                chunk.SetBoolean("Selected", o.Attributes?.Selected ?? false);
                var ps = o is IGH_Component c ? c.Params : null;
                chunk.SetInt32("Inputs", ps?.Input.Count ?? 0);
                chunk.SetInt32("Outputs", ps?.Output.Count ?? 0);
                var all = ParamsOf(o).ToList();
                for (int k = 0; k < all.Count; k++)
                {
                    var pc = chunk.CreateChunk("Param", k);
                    pc.SetGuid("InstanceGuid", all[k].InstanceGuid);
                    pc.SetInt32("SourceCount", all[k].SourceCount);
                    for (int s = 0; s < all[k].SourceCount; s++) pc.SetGuid("Source", s, all[k].Sources[s].InstanceGuid);
                }
                o.Write(chunk.CreateChunk("Container"));
            }
            return true;
        }

        /// <summary>Reads objects from an archive chunk; an object whose plug-in is not loaded becomes a placeholder.</summary>
        public bool Read(GH_IReader reader)
        {
            int n = reader.GetInt32("ObjectCount");
            var wires = new List<(IGH_Param param, GH_IReader chunk)>();
            var added = new List<IGH_DocumentObject>();
            for (int i = 0; i < n; i++)
            {
                var chunk = reader.FindChunk("Object", i);
                var guid = chunk.GetGuid("GUID");
                var obj = Instances.ComponentServer.EmitObject(guid)
                    ?? new GH_PlaceholderComponent(guid, chunk.GetString("TypeName"), chunk.GetInt32("Inputs"), chunk.GetInt32("Outputs"));
                obj.NewInstanceGuid(chunk.GetGuid("InstanceGuid"));
                obj.Read(chunk.FindChunk("Container"));
                if (obj is IGH_VariableParameterComponent v && obj is IGH_Component vc)
                {
                    while (vc.Params.Input.Count < chunk.GetInt32("Inputs")) vc.Params.RegisterInputParam(v.CreateParameter(GH_ParameterSide.Input, vc.Params.Input.Count));
                    while (vc.Params.Output.Count < chunk.GetInt32("Outputs")) vc.Params.RegisterOutputParam(v.CreateParameter(GH_ParameterSide.Output, vc.Params.Output.Count));
                    v.VariableParameterMaintenance();
                }
                obj.CreateAttributes();
                obj.Attributes.Pivot = new PointF((float)chunk.GetDouble("PivotX"), (float)chunk.GetDouble("PivotY"));
                obj.Attributes.Selected = chunk.GetBoolean("Selected");
                var all = ParamsOf(obj).ToList();
                for (int k = 0; k < all.Count; k++)
                {
                    var pc = chunk.FindChunk("Param", k);
                    if (pc == null) continue;
                    all[k].NewInstanceGuid(pc.GetGuid("InstanceGuid"));
                    wires.Add((all[k], pc));
                }
                obj.Attributes.PerformLayout();
                Attach(obj, this);
                m_objects.Add(obj);
                added.Add(obj);
            }
            foreach (var (param, pc) in wires)
                for (int s = 0; s < pc.GetInt32("SourceCount"); s++)
                    if (FindObject(pc.GetGuid("Source", s), false) is IGH_Param src) param.AddSource(src);
            ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(this, added));
            return true;
        }
    }

    public partial class GH_DocumentServer : IEnumerable<GH_Document>
    {
        private readonly List<GH_Document> _docs = new List<GH_Document>();
        public int DocumentCount => _docs.Count;
        public GH_Document this[int index] => _docs[index];
        public delegate void DocumentAddedEventHandler(GH_DocumentServer sender, GH_Document doc);
        public delegate void DocumentRemovedEventHandler(GH_DocumentServer sender, GH_Document doc);
        public event DocumentAddedEventHandler DocumentAdded;
        public event DocumentRemovedEventHandler DocumentRemoved;
        public void AddDocument(GH_Document doc)
        {
            if (_docs.Contains(doc)) return;
            _docs.Insert(0, doc);
            DocumentAdded?.Invoke(this, doc);
        }
        /// <summary>Reads a document from a file and adds it (made active when makeActive is set).</summary>
        public GH_Document AddDocument(string path, bool makeActive)
        {
            var archive = new GH_Archive();
            archive.ReadFromFile(path);
            var doc = new GH_Document { FilePath = path };
            doc.Read(archive.Root);
            doc.IsModified = false;
            AddDocument(doc);
            if (makeActive && Instances.ActiveCanvas != null) Instances.ActiveCanvas.Document = doc;
            return doc;
        }
        public void RemoveDocument(GH_Document doc)
        {
            if (!_docs.Remove(doc)) return;
            if (Instances.ActiveCanvas?.Document == doc) Instances.ActiveCanvas.Document = null;
            doc.ChangeContext(GH_DocumentContext.Close);
            DocumentRemoved?.Invoke(this, doc);
        }
        /// <summary>Removes a document, asking first when it holds unsaved changes; false when the user cancels.</summary>
        public bool SafeRemoveDocument(GH_Document doc)
        {
            if (doc.IsModified)
            {
                var answer = MessageBox.Show($"Save changes to {doc.DisplayName}?", "Grasshopper", MessageBoxButtons.YesNoCancel);
                if (answer == DialogResult.Cancel) return false;
                if (answer == DialogResult.Yes && doc.FilePath != null) GH_DocumentIO.SaveQuiet(doc, doc.FilePath);
            }
            RemoveDocument(doc);
            return true;
        }
        public IEnumerator<GH_Document> GetEnumerator() => _docs.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum GH_ClipboardType { System, Local, Global }

    /// <summary>Copies objects out of a document and pastes them as a new document.</summary>
    public partial class GH_DocumentIO
    {
        /// <summary>
        /// Every clipboard type, System included, is only an entry in this static dictionary and
        /// lasts as long as the process; in Grasshopper the System type goes through the
        /// operating-system clipboard.
        /// </summary>
        private static readonly Dictionary<GH_ClipboardType, GH_Chunk> _clipboards = new Dictionary<GH_ClipboardType, GH_Chunk>();
        public GH_DocumentIO(GH_Document doc) { Document = doc; }
        public GH_Document Document { get; private set; }
        public bool Copy(GH_ClipboardType type, IEnumerable<Guid> ids)
        {
            var set = new HashSet<Guid>(ids);
            var part = new GH_Document();
            foreach (var o in Document.Objects.Where(o => set.Contains(o.InstanceGuid))) part.m_objects.Add(o);
            var chunk = new GH_Chunk("Clipboard");
            part.Write(chunk);
            _clipboards[type] = chunk;
            return true;
        }
        public bool Paste(GH_ClipboardType type)
        {
            if (!_clipboards.TryGetValue(type, out var chunk)) return false;
            Document = new GH_Document();
            Document.Read(chunk);
            return true;
        }
        public static bool SaveQuiet(GH_Document doc, string path)
        {
            var archive = new GH_Archive();
            doc.Write(archive.Root);
            archive.WriteToFile(path);
            doc.FilePath = path;
            doc.IsModified = false;
            return true;
        }
    }
}
