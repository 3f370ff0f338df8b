using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;

namespace Bedrock.Commands
{
    public static class DuplicateCommand
    {
        const int Padding = 10; // space between originals and duplicates

        public static void Execute(GH_Document doc)
        {
            var selected = doc.SelectedObjects().ToList();
            if (selected.Count == 0) return;

            // Collect selected groups and their members
            var selectedGroups = selected.OfType<GH_Group>().ToList();
            var groupMemberSet = new HashSet<Guid>();
            foreach (var g in selectedGroups)
            {
                foreach (var oid in g.ObjectIDs)
                    groupMemberSet.Add(oid);
            }

            // Build clone set: groups + their members + standalone objects not in any group
            var cloneSet = new HashSet<Guid>();
            foreach (var g in selectedGroups)
                cloneSet.Add(g.InstanceGuid);
            foreach (var id in groupMemberSet)
                cloneSet.Add(id);
            foreach (var obj in selected)
            {
                // Groups were already added with their members; a non-grouped standalone object is
                // added only once here.
                if (obj is GH_Group) continue;
                // Members of a selected group are already in the set through the group.
                if (!groupMemberSet.Contains(obj.InstanceGuid))
                    cloneSet.Add(obj.InstanceGuid);
            }

            var objectIds = new List<Guid>(cloneSet);

            // Skip if somehow empty
            if (objectIds.Count == 0) return;

            // Compute the bounding box of the full selection in canvas coords
            float minY = float.MaxValue;
            float maxY = float.MinValue;

            foreach (var id in objectIds)
            {
                var obj = doc.FindObject(id, true);
                // Objects without a found instance or bounds are left out of the height, so an
                // empty result keeps minY at MaxValue.
                if (obj == null) continue;
                var bounds = obj.Attributes?.Bounds;
                if (bounds == null) continue;
                var b = bounds.Value;
                if (b.Bottom > maxY) maxY = b.Bottom;
                if (b.Top < minY) minY = b.Top;
            }

            // The copy is shifted down by the full height of the selection plus Padding, so it
            // starts just below the lowest original. With tops at 100 and bottoms at 340, deltaY
            // is 240 + 10 = 250.
            int deltaY = (int)Math.Round(maxY - minY) + Padding;

            // Serialize selected objects into a temporary GH_DocumentIO, then paste
            var docIO = new GH_DocumentIO(doc);
            docIO.Copy(GH_ClipboardType.Global, objectIds);
            docIO.Paste(GH_ClipboardType.Global);

            var clone = docIO.Document;

            // Translate the clone (which already holds the full selection) down
            clone.TranslateObjects(new System.Drawing.Size(0, deltaY), false);

            clone.SelectAll();
            // New GUIDs are needed so merging does not collide with the originals still in doc;
            // all IDs used later must be read after this call.
            clone.MutateAllIds();

            // After MutateAllIds, all objects in the clone have new GUIDs
            var clonedGuids = new HashSet<Guid>();
            // Component parameters are not top-level objects, so their IDs are added separately;
            // otherwise wires between cloned components would be cut as external.
            foreach (var obj in clone.Objects)
            {
                clonedGuids.Add(obj.InstanceGuid);
                if (obj is IGH_Component comp)
                {
                    foreach (var p in comp.Params.Input)
                        clonedGuids.Add(p.InstanceGuid);
                    foreach (var p in comp.Params.Output)
                        clonedGuids.Add(p.InstanceGuid);
                }
            }

            // Remove external wire connections: any source not in the cloned set is stale
            foreach (var param in clone.Objects.OfType<IGH_Param>())
            {
                if (param.SourceCount > 0)
                {
                    // ToList takes a snapshot first, since RemoveSource changes Sources while it
                    // is being enumerated.
                    var externals = param.Sources.Where(s => !clonedGuids.Contains(s.InstanceGuid)).ToList();
                    foreach (var ext in externals)
                        param.RemoveSource(ext);
                }
            }

            // Also remove external wire connections from component input params
            foreach (var comp in clone.Objects.OfType<IGH_Component>())
            {
                foreach (var param in comp.Params.Input)
                {
                    if (param.SourceCount > 0)
                    {
                        var externals = param.Sources.Where(s => !clonedGuids.Contains(s.InstanceGuid)).ToList();
                        foreach (var ext in externals)
                            param.RemoveSource(ext);
                    }
                }
            }

            // Record new IDs (post-mutation) for undo
            var newIds = clone.Objects.Select(o => o.InstanceGuid).ToList();

            // Merge clone into the original document
            doc.DeselectAll();
            doc.MergeDocument(clone);

            // Push undo record
            var record = new GH_UndoRecord("Duplicate");
            // The undo action keeps docIO so Redo can merge the same clone again.
            record.AddAction(new RemoveObjectsUndoAction(newIds, docIO));
            doc.UndoUtil.RecordEvent(record);

            // The merged copy is recomputed here (and by the action's Redo); the undo record itself
            // reports that it does not expire the solution.
            doc.NewSolution(false);
            Instances.ActiveCanvas?.Refresh();
        }

        // Undo action that removes newly pasted objects by ID, and can re-paste from the clone document.
        sealed class RemoveObjectsUndoAction : IGH_UndoAction
        {
            List<Guid> _objectIds;
            GH_DocumentIO _docIO;

            public RemoveObjectsUndoAction(List<Guid> objectIds, GH_DocumentIO docIO)
            {
                _objectIds = objectIds;
                _docIO = docIO;
            }

            /// <summary>
            /// Parameterless constructor lets the undo system create the action before Read fills
            /// it.
            /// </summary>
            public RemoveObjectsUndoAction() { }

            public void Undo(GH_Document doc)
            {
                foreach (var id in _objectIds)
                {
                    // Objects already gone are skipped, so Undo tolerates a partly removed copy.
                    var obj = doc.FindObject(id, true);
                    if (obj != null)
                        doc.RemoveObject(obj, false);
                }
                doc.NewSolution(false);
            }

            public void Redo(GH_Document doc)
            {
                doc.DeselectAll();
                doc.MergeDocument(_docIO.Document);
                doc.NewSolution(false);
            }

            public bool Write(GH_IO.Serialization.GH_IWriter writer)
            {
                // IDs are written as IdCount followed by keys Id0, Id1 and so on; Read expects the
                // same layout.
                writer.SetInt32("IdCount", _objectIds.Count);
                for (int i = 0; i < _objectIds.Count; i++)
                    writer.SetGuid("Id" + i, _objectIds[i]);

                var clonedChunk = writer.CreateChunk("ClonedDoc");
                _docIO.Document.Write(clonedChunk);

                return true;
            }

            public bool Read(GH_IO.Serialization.GH_IReader reader)
            {
                int count = reader.GetInt32("IdCount");
                _objectIds = new List<Guid>(count);
                for (int i = 0; i < count; i++)
                    _objectIds.Add(reader.GetGuid("Id" + i));

                var clonedChunk = reader.FindChunk("ClonedDoc");
                // When the chunk is absent, _docIO stays unset.
                if (clonedChunk != null)
                {
                    var doc = new GH_Document();
                    doc.Read(clonedChunk);
                    _docIO = new GH_DocumentIO(doc);
                }

                return true;
            }

            /// <summary>
            /// An action with no recorded IDs has nothing to undo.
            /// </summary>
            public bool IsValid => _objectIds != null && _objectIds.Count > 0;
            public string MenuName => "Duplicate";
            public Guid OwnerGuid => Guid.Empty;
            public bool ExpiresSolution => false;
            public bool ExpiresDisplay => false;
            public GH_UndoState State { get; set; }
        }
    }
}
