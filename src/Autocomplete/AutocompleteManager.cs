/*
 * Learns which component types get wired to which, for autocomplete. Enable opens the database,
 * then on a pool thread seeds a catalog of compiled component types with their port types, once
 * per database. Each document added afterwards is hooked. Added components are recorded as
 * instances, and after each solution a background scan counts every wire between components.
 * _knownConnections is the deduplication set, so each wire is counted at most once per session.
 * Saved documents are indexed on arrival, so the wires they already contain are marked before the
 * first scan.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Grasshopper;
using Grasshopper.Kernel;

namespace Bedrock.Autocomplete
{
    internal static class AutocompleteManager
    {
        private static bool _enabled;
        /// <summary>
        /// Concurrent because pool-thread scans and IndexDocument both add to it; only keys matter,
        /// and each value is 0.
        /// </summary>
        private static readonly ConcurrentDictionary<string, byte> _knownConnections = new();

        public static void Enable()
        {
            if (_enabled) return;
            _enabled = true;

            // _enabled is reset if the database fails to open, leaving nothing hooked so a later
            // Enable tries again.
            if (!AutocompleteDatabase.Initialize())
            {
                _enabled = false;
                return;
            }

            // Seeding runs on a pool thread; DocumentAdded is hooked at once without waiting for
            // it.
            ThreadPool.QueueUserWorkItem(_ => SeedTypeCatalog());
            Instances.DocumentServer.DocumentAdded += OnDocumentAdded;
        }

        public static void Disable()
        {
            if (!_enabled) return;
            _enabled = false;

            // Documents already hooked keep their ObjectsAdded and SolutionEnd handlers; these
            // return early through the _enabled check.
            Instances.DocumentServer.DocumentAdded -= OnDocumentAdded;
            AutocompleteDatabase.Shutdown();
        }

        private static void SeedTypeCatalog()
        {
            try
            {
                // Once the database reports itself seeded, later enables skip the whole catalog
                // pass.
                if (AutocompleteDatabase.IsSeeded()) return;

                var cs = Instances.ComponentServer;
                if (cs == null) return;

                foreach (var proxy in cs.ObjectProxies)
                {
                    // Only compiled objects with a non-empty name are catalogued.
                    if (proxy.Kind != GH_ObjectType.CompiledObject) continue;

                    var guidStr = proxy.Guid.ToString();
                    var name = proxy.Desc?.Name;
                    if (string.IsNullOrEmpty(name)) continue;

                    var category = proxy.Desc?.Category;
                    var subcategory = proxy.Desc?.SubCategory;

                    // Get port info from a temporary instance
                    string? inputTypes = null, outputTypes = null;
                    try
                    {
                        // A throwaway instance exposes the port types, joined with commas in port
                        // order; non-components, or objects that throw while being created, get
                        // null for both.
                        var comp = proxy.CreateInstance() as IGH_Component;
                        if (comp != null)
                        {
                            inputTypes = string.Join(",", comp.Params.Input.Select(p => p.Type.FullName ?? p.Type.Name));
                            outputTypes = string.Join(",", comp.Params.Output.Select(p => p.Type.FullName ?? p.Type.Name));
                        }
                    }
                    catch { }

                    // The source is the library file name without folder or extension, or null
                    // when the proxy has no location.
                    var source = string.IsNullOrEmpty(proxy.Location)
                        ? null
                        : System.IO.Path.GetFileNameWithoutExtension(proxy.Location);

                    AutocompleteDatabase.UpsertTypeNode(guidStr, name, category, subcategory,
                        source, inputTypes, outputTypes);
                }

                BedrockLog.Debug("Autocomplete: seeded type catalog");
            }
            catch (Exception ex)
            {
                BedrockLog.Error("Autocomplete seeding failed", ex);
            }
        }

        private static void OnDocumentAdded(GH_DocumentServer server, GH_Document doc)
        {
            if (!_enabled || doc == null) return;

            doc.ObjectsAdded += OnObjectsChanged;
            // Hooks are added for unsaved documents too, though only saved ones are indexed below.
            doc.SolutionEnd += OnSolutionEnd;

            var filePath = doc.FilePath;
            if (string.IsNullOrEmpty(filePath)) return;

            // Indexed here, before the document's first solution can end, so the solution scan
            // finds the existing wires marked as known.
            IndexDocument(doc, filePath);
        }

        /// <summary>
        /// Every existing wire is first marked as known so the solution scan skips it. Only for a
        /// document seen the first time are the definition, its component instances and one count
        /// per wire written.
        /// </summary>
        private static void IndexDocument(GH_Document doc, string filePath)
        {
            try
            {
                // Checked before anything is written, because UpsertDefinition below makes the
                // definition exist. A file whose components were recorded while it was unsaved
                // had its wires counted then, so it is not new either.
                var isNew = !AutocompleteDatabase.DefinitionExists(filePath) &&
                    !AutocompleteDatabase.AnyInstanceExists(doc.Objects.OfType<IGH_Component>().Select(c => c.InstanceGuid.ToString()));

                foreach (var obj in doc.Objects)
                {
                    if (obj is IGH_Component comp)
                    {
                        foreach (var input in comp.Params.Input)
                        {
                            foreach (var source in input.Sources)
                            {
                                var upComp = source.Attributes?.GetTopLevel?.DocObject as IGH_Component;
                                if (upComp == null) continue;

                                // A wire from output A of instance X into input B of instance Y
                                // gets the key "X|A|Y|B", the same key ScanConnections builds.
                                var dedupKey = $"{upComp.InstanceGuid}|{source.Name}|{comp.InstanceGuid}|{input.Name}";
                                _knownConnections.TryAdd(dedupKey, 0);
                            }
                        }
                    }
                }

                // Known documents stop here, so reopening a file marks its wires but never counts
                // them twice.
                if (!isNew) return;

                AutocompleteDatabase.UpsertDefinition(filePath, null);

                foreach (var obj in doc.Objects)
                {
                    if (obj is IGH_Component comp)
                    {
                        var instanceGuid = comp.InstanceGuid.ToString();
                        var typeGuid = comp.ComponentGuid.ToString();
                        AutocompleteDatabase.UpsertInstance(instanceGuid, typeGuid, comp.NickName, filePath);
                    }
                }

                foreach (var obj in doc.Objects)
                {
                    if (obj is not IGH_Component comp) continue;

                    foreach (var input in comp.Params.Input)
                    {
                        foreach (var source in input.Sources)
                        {
                            var upComp = source.Attributes?.GetTopLevel?.DocObject as IGH_Component;
                            if (upComp == null) continue;

                            // Counts are kept per pair of types and port names, so two wires
                            // between the same pair add two.
                            AutocompleteDatabase.IncrementTypeConnection(
                                upComp.ComponentGuid.ToString(),
                                comp.ComponentGuid.ToString(),
                                source.Name,
                                input.Name);
                        }
                    }
                }

                BedrockLog.Debug($"Autocomplete: indexed {filePath}");
            }
            catch (Exception ex)
            {
                BedrockLog.Error("Autocomplete indexing failed", ex);
            }
        }

        private static void OnObjectsChanged(object sender, GH_DocObjectEventArgs e)
        {
            if (!_enabled) return;

            foreach (var obj in e.Objects)
            {
                if (obj is IGH_Component comp)
                {
                    // The path comes from the component's own document; an unsaved one records an
                    // empty path.
                    var doc = comp.OnPingDocument();
                    var filePath = doc?.FilePath ?? "";
                    AutocompleteDatabase.UpsertInstance(
                        comp.InstanceGuid.ToString(),
                        comp.ComponentGuid.ToString(),
                        comp.NickName,
                        filePath);
                }
            }
        }

        private static void OnSolutionEnd(object sender, GH_SolutionEventArgs e)
        {
            if (!_enabled) return;
            var doc = sender as GH_Document;
            if (doc == null) return;

            ThreadPool.QueueUserWorkItem(_ => ScanConnections(doc));
        }

        private static void ScanConnections(GH_Document doc)
        {
            try
            {
                // ToArray copies the object list before iterating on this pool thread.
                foreach (var obj in doc.Objects.ToArray())
                {
                    if (obj is not IGH_Component comp) continue;

                    foreach (var input in comp.Params.Input)
                    {
                        foreach (var source in input.Sources)
                        {
                            var upComp = source.Attributes?.GetTopLevel?.DocObject as IGH_Component;
                            if (upComp == null) continue;

                            var dedupKey = $"{upComp.InstanceGuid}|{source.Name}|{comp.InstanceGuid}|{input.Name}";
                            // TryAdd fails for a wire already marked, so it is counted at most
                            // once per session however many solutions run; removing and redrawing
                            // it between the same instances and ports adds nothing.
                            if (!_knownConnections.TryAdd(dedupKey, 0)) continue;

                            AutocompleteDatabase.IncrementTypeConnection(
                                upComp.ComponentGuid.ToString(),
                                comp.ComponentGuid.ToString(),
                                source.Name,
                                input.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BedrockLog.Error("Autocomplete connection scan failed", ex);
            }
        }
    }
}
