/*
 * When enabled, watches parameter objects in open documents. When a standalone parameter, one
 * whose attributes are its own top-level object, gets a new nickname, that name is copied to every
 * standalone parameter reachable from it through wires. Two sets track subscriptions: documents,
 * for ObjectsAdded and ObjectsDeleted, and parameters, for ObjectChanged. Both are kept in step as
 * documents and objects come and go. Enable and Disable return early when already in the requested
 * state. Each propagation is recorded as one undo event made of NameUndoAction entries.
 */
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;

namespace Bedrock.Commands
{
    public static class PropagateRenameManager
    {
        private static readonly HashSet<GH_Document> _subscribedDocs = new();
        private static readonly HashSet<IGH_DocumentObject> _subscribedObjects = new();
        private static bool _active;
        /// <summary>
        /// Set while other params are being renamed. Setting their NickName raises ObjectChanged on
        /// them, and without this guard each would start its own propagation.
        /// </summary>
        private static bool _propagating;

        public static void Enable()
        {
            if (_active) return;
            _active = true;

            Instances.DocumentServer.DocumentAdded += OnDocumentAdded;
            Instances.DocumentServer.DocumentRemoved += OnDocumentRemoved;

            var count = Instances.DocumentServer.DocumentCount;
            BedrockLog.Debug($"PropagateRename: Enable called, {count} existing docs");

            // Documents already open are subscribed here; later ones arrive through DocumentAdded.
            for (int i = 0; i < count; i++)
                SubscribeDocument(Instances.DocumentServer[i]);
        }

        public static void Disable()
        {
            if (!_active) return;
            _active = false;

            Instances.DocumentServer.DocumentAdded -= OnDocumentAdded;
            Instances.DocumentServer.DocumentRemoved -= OnDocumentRemoved;

            foreach (var doc in _subscribedDocs)
            {
                doc.ObjectsAdded -= OnObjectsAdded;
                doc.ObjectsDeleted -= OnObjectsDeleted;
            }
            _subscribedDocs.Clear();

            foreach (var obj in _subscribedObjects)
                obj.ObjectChanged -= OnObjectChanged;
            _subscribedObjects.Clear();
        }

        private static void OnDocumentAdded(GH_DocumentServer sender, GH_Document doc)
        {
            if (doc != null && _active) SubscribeDocument(doc);
        }

        private static void OnDocumentRemoved(GH_DocumentServer sender, GH_Document doc)
        {
            // Only documents this manager subscribed are processed, so removing an unknown
            // document does nothing.
            if (doc == null || !_subscribedDocs.Remove(doc)) return;
            doc.ObjectsAdded -= OnObjectsAdded;
            doc.ObjectsDeleted -= OnObjectsDeleted;

            var toRemove = new List<IGH_DocumentObject>();
            foreach (var obj in _subscribedObjects)
            {
                // Drops every watched param that belongs to the removed document or no longer
                // reports any document.
                if (obj.OnPingDocument() == null || obj.OnPingDocument() == doc)
                    toRemove.Add(obj);
            }
            foreach (var obj in toRemove)
            {
                obj.ObjectChanged -= OnObjectChanged;
                _subscribedObjects.Remove(obj);
            }
        }

        private static void SubscribeDocument(GH_Document doc)
        {
            // Add returns false for a known document, so handlers are never attached twice.
            if (!_subscribedDocs.Add(doc)) return;

            doc.ObjectsAdded += OnObjectsAdded;
            doc.ObjectsDeleted += OnObjectsDeleted;

            int subscribed = 0;
            foreach (var obj in doc.Objects)
            {
                TrySubscribeObject(obj);
                // This count is only for the log; TrySubscribeObject does its own filtering.
                if (obj is IGH_Param) subscribed++;
            }
            BedrockLog.Debug($"PropagateRename: Subscribed doc '{doc.DisplayName}', {subscribed} params found");
        }

        private static void OnObjectsAdded(object? sender, GH_DocObjectEventArgs e)
        {
            foreach (var obj in e.Objects)
                TrySubscribeObject(obj);
        }

        private static void OnObjectsDeleted(object? sender, GH_DocObjectEventArgs e)
        {
            foreach (var obj in e.Objects)
                if (_subscribedObjects.Remove(obj))
                    obj.ObjectChanged -= OnObjectChanged;
        }

        private static void TrySubscribeObject(IGH_DocumentObject obj)
        {
            // Only parameter objects are watched, and the set guards against attaching the handler
            // twice.
            if (obj is IGH_Param && _subscribedObjects.Add(obj))
                obj.ObjectChanged += OnObjectChanged;
        }

        private static void OnObjectChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
        {
            if (_propagating) return;
            // Both nickname event types trigger propagation; any other change is ignored.
            if (e.Type != GH_ObjectEventType.NickName && e.Type != GH_ObjectEventType.NickNameAccepted) return;
            if (sender is not IGH_Param param) return;

            var standalone = IsStandaloneParam(param);
            BedrockLog.Debug($"PropagateRename: NickName change on '{param.NickName}', standalone={standalone}");
            // Params inside components are never propagation sources.
            if (!standalone) return;

            var doc = sender.OnPingDocument();
            if (doc == null) return;

            _propagating = true;
            try
            {
                var all = new HashSet<IGH_Param>();
                CollectParamChain(param, all);

                var newName = param.NickName;
                var record = new GH_UndoRecord("Propagate nickname");

                foreach (var p in all)
                {
                    // The edited param and params already carrying the name get no undo action and
                    // are not touched.
                    if (p == param) continue;
                    if (p.NickName == newName) continue;
                    record.AddAction(new NameUndoAction(p, p.NickName, newName));
                    p.NickName = newName;
                    p.Attributes.ExpireLayout();
                }

                // If no connected param needed a change, nothing is recorded and the canvas is not
                // refreshed.
                if (record.ActionCount > 0)
                {
                    doc.UndoUtil.RecordEvent(record);
                    var canvas = Instances.ActiveCanvas;
                    if (canvas != null) canvas.Refresh();
                }
            }
            finally
            {
                // Cleared in finally so that a failing rename cannot leave propagation switched
                // off for good.
                _propagating = false;
            }
        }

        /// <summary>
        /// Depth-first walk over both sources and recipients. The visited set ends recursion on
        /// cycles and shared neighbours. Params owned by components are not followed. Example: for
        /// wires A→B, B→C and B→component input X, renaming A reaches B and C but not X.
        /// </summary>
        private static void CollectParamChain(IGH_Param start, HashSet<IGH_Param> visited)
        {
            if (!visited.Add(start)) return;

            foreach (var source in start.Sources)
            {
                var topLevel = source.Attributes?.GetTopLevel?.DocObject as IGH_Param;
                if (topLevel != null && topLevel == source)
                    CollectParamChain(topLevel, visited);
            }

            foreach (var recipient in start.Recipients)
            {
                var topLevel = recipient.Attributes?.GetTopLevel?.DocObject as IGH_Param;
                if (topLevel != null && topLevel == recipient)
                    CollectParamChain(topLevel, visited);
            }
        }

        private static bool IsStandaloneParam(IGH_Param param)
        {
            // Null attributes or a null top-level object make the param count as not standalone.
            return param.Attributes?.GetTopLevel?.DocObject == param;
        }
    }
}
