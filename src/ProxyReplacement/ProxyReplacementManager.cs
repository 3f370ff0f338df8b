using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.ProxyReplacement
{
    /// <summary>
    /// Central manager that detects and replaces Metahopper proxy components
    /// with live equivalents.
    ///
    /// Detection strategy
    /// ──────────────────
    /// Uses <see cref="GH_DocumentServer.DocumentAdded"/> to catch documents
    /// that were just loaded from disk and then calls
    /// <see cref="GH_Document.ScheduleSolution(int, GH_Document.GH_ScheduleDelegate)"/>
    /// with a 1 ms delay so the proxies are replaced in a scheduled callback.
    ///
    /// Replacement order
    /// ─────────────────
    /// New objects are added to the document before any wires are created
    /// between them and the existing objects.
    ///
    /// Connection preservation
    /// ────────────────────────
    /// Proxy components had working IO at the time the file was saved, so
    /// their Sources / Recipients lists are populated and survive even though
    /// the missing DLL means GetValue / SetValue are no-ops.  We copy those
    /// lists onto the replacement AFTER adding it to the document.
    /// </summary>
    public static class ProxyReplacementManager
    {
        // ── Public interface ──────────────────────────────────────────────────

        /// <summary>
        /// Subscribes to document-loaded events.
        /// </summary>
        public static void Enable()
        {
            // Guards against subscribing twice. A double subscription would schedule the
            // replacement twice for every loaded document.
            if (_active) return;
            _active = true;
            Instances.DocumentServer.DocumentAdded += OnDocumentAdded;
        }

        /// <summary>Unsubscribes from document events.</summary>
        public static void Disable()
        {
            // Mirrors the guard in Enable so the flag and the subscription stay in step.
            if (!_active) return;
            _active = false;
            Instances.DocumentServer.DocumentAdded -= OnDocumentAdded;
        }

        // ── Private ───────────────────────────────────────────────────────────

        private static bool _active;

        private static void OnDocumentAdded(GH_DocumentServer sender, GH_Document doc)
        {
            if (doc is null || !_active) return;

            // Collect active rules for this session.
            var ruleMap = new Dictionary<Guid, ProxyReplacementRule>();
            foreach (var rule in ProxyReplacementConfig.Rules)
            {
                // A rule only applies while its target GUID cannot be emitted, that is, while the
                // original component is not installed. If it is installed, its objects are left
                // untouched.
                if (ProxyReplacementConfig.IsRuleEnabled(rule) &&
                    Instances.ComponentServer.EmitObject(rule.TargetComponentGuid) is null)
                {
                    // The indexer overwrites rather than throws, so with duplicate target GUIDs
                    // the last rule in the list wins.
                    ruleMap[rule.TargetComponentGuid] = rule;
                }
            }

            // No active rule means no scheduled solution is requested at all.
            if (ruleMap.Count == 0) return;

            // Schedule the replacement in a solution 1 ms from now.
            doc.ScheduleSolution(1, _ => ReplaceProxies(doc, ruleMap));
        }

        private static void ReplaceProxies(
            GH_Document doc,
            Dictionary<Guid, ProxyReplacementRule> ruleMap)
        {
            // Match document objects against the rules by component GUID.
            var toReplace = new List<(IGH_DocumentObject proxy, ProxyReplacementRule rule)>();

            // Matching runs on a snapshot of the object list taken before any object is added or
            // removed below.
            foreach (var obj in doc.Objects.ToList())
            {
                if (ruleMap.TryGetValue(obj.ComponentGuid, out var rule))
                    toReplace.Add((obj, rule));
            }

            if (toReplace.Count == 0) return;

            // A single record for every proxy, so one undo step restores all of them together.
            var undo = new GH_UndoRecord("Replace missing components");

            foreach (var (proxy, rule) in toReplace)
            {
                // The try wraps each proxy, so one failing rule is logged and the remaining
                // proxies are still processed. Actions recorded before the failure stay in the
                // undo record.
                try
                {
                    // 1. Create the replacement (not yet in document)
                    var replacement = rule.CreateReplacement(proxy);
                    // Null from the rule leaves this proxy in the document unchanged.
                    if (replacement is null) continue;

                    // 2. Add to document FIRST, before any wires are made
                    undo.AddAction(new GH_AddObjectAction(replacement));
                    // Added without its own undo entry, since the GH_AddObjectAction above covers
                    // it. It must be in the document before RewireConnections runs.
                    doc.AddObject(replacement, false, doc.ObjectCount + 1);

                    // 3. Copy canvas position
                    if (proxy.Attributes?.Pivot is { } pivot)
                        replacement.Attributes.Pivot = new System.Drawing.PointF(pivot.X, pivot.Y);

                    // 4. Copy nickname
                    var nickname = string.IsNullOrEmpty(proxy.NickName)
                        ? proxy.Name
                        : proxy.NickName;
                    // If the proxy has neither a nickname nor a name, the replacement keeps its
                    // own default nickname.
                    if (!string.IsNullOrEmpty(nickname))
                        replacement.NickName = nickname;

                    // 5. Re-wire all connections now both objects are in the document
                    RewireConnections(doc, proxy, replacement, undo);

                    // 6. Remove the proxy — record before action for correct undo
                    undo.AddAction(new GH_RemoveObjectAction(proxy));
                    // Removed only after rewiring. Removing the proxy first would empty the
                    // Sources and Recipients that RewireConnections copies.
                    doc.RemoveObject(proxy, false);

                    // 7. Update layout and canvas
                    replacement.Attributes.ExpireLayout();
                    replacement.Attributes.PerformLayout();
                    replacement.ExpirePreview(true);

                    BedrockLog.Debug(
                        $"ProxyReplacement: replaced '{rule.DisplayName}' proxy → {replacement.GetType().Name}");
                }
                catch (Exception ex)
                {
                    BedrockLog.Error(
                        $"ProxyReplacement: failed to replace '{rule.DisplayName}'", ex);
                }
            }

            // An empty record is not pushed, so a load with nothing replaced adds no undo step.
            if (undo.ActionCount > 0)
                doc.UndoUtil.RecordEvent(undo);
        }

        /// <summary>
        /// Transplants all connections from <paramref name="proxy"/> onto
        /// <paramref name="replacement"/>.
        ///
        /// Uses GH_Param.AddSource / RemoveSource (param-level API).
        /// </summary>
        private static void RewireConnections(
            GH_Document doc,
            IGH_DocumentObject proxy,
            IGH_DocumentObject replacement,
            GH_UndoRecord undoRecord)
        {
            // Only parameter replacements can take wires. Any other replacement is still added and
            // the proxy still removed, but no connections are carried over.
            if (replacement is not IGH_Param replParam) return;

            // ── Input connections ────────────────────────────────────────────
            // Proxy presents MarkdownDataDescription as a regular GH_Component
            // whose first input ("MarkdownData") receives source links from
            // whatever was connected to it when the file was saved.
            // Param-level proxies (GH_Param) store sources directly.
            if (proxy is IGH_Component proxyComp)
            {
                // Only the sources of the proxy's first input are carried over
                // onto the replacement.
                if (proxyComp.Params.Input.Count > 0)
                {
                    // The copy decouples the loop from the proxy's live source list.
                    var sources = proxyComp.Params.Input[0].Sources.ToList();
                    foreach (var source in sources)
                    {
                        // Recorded before AddSource so that undo restores the wire state from
                        // before the change.
                        undoRecord.AddAction(new GH_WireAction(replParam));
                        replParam.AddSource(source);   // same doc → succeeds now
                    }
                }

                // ── Output connections ───────────────────────────────────────
                if (proxyComp.Params.Output.Count > 0)
                {
                    // Only the first output's recipients are moved. Wires from any other output
                    // are lost when the proxy is removed.
                    var outParam = proxyComp.Params.Output[0];
                    // ToList is required because RemoveSource below changes this Recipients list
                    // during the loop.
                    foreach (var recipient in outParam.Recipients.ToList())
                    {
                        undoRecord.AddAction(new GH_WireAction(recipient));
                        // The new wire is added before the old one is removed, so the recipient
                        // never loses its link to the replacement.
                        recipient.AddSource(replParam);
                        recipient.RemoveSource(outParam);
                    }
                }
            }
            else if (proxy is IGH_Param proxyParam)
            {
                // Proxy was a GH_Param (data-transfer param proxy)
                foreach (var source in proxyParam.Sources.ToList())
                {
                    undoRecord.AddAction(new GH_WireAction(replParam));
                    replParam.AddSource(source);
                }
                // ToList is required here too, because RemoveSource changes proxyParam.Recipients.
                foreach (var recipient in proxyParam.Recipients.ToList())
                {
                    undoRecord.AddAction(new GH_WireAction(recipient));
                    recipient.AddSource(replParam);
                    recipient.RemoveSource(proxyParam);
                }
            }
        }
    }
}
