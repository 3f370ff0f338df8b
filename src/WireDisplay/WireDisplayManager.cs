/*
 * Sets each connected parameter's wire display in Grasshopper documents from the length of its
 * longest incoming wire: default when short, faint beyond one threshold, hidden beyond another.
 * Enable hooks document opening and closing, a left mouse-up on the active canvas, and each
 * subscribed document's object add, delete and solution-end events. Each of these can lead to a
 * full rescan of a document through ProcessAllWires. The first display seen on each changed
 * parameter is stored by instance GUID, and Disable writes those values back before dropping every
 * subscription. A static flag keeps scans from nesting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.WireDisplay;

public static class WireDisplayManager
{
    /// <summary>
    /// Set for the span of ProcessAllWires, so that document events firing during a scan are
    /// ignored instead of starting a nested scan.
    /// </summary>
    private static bool _isProcessing;
    /// <summary>
    /// Keeps handlers from being attached twice to one document, and lists the documents that
    /// RestoreAllWires searches.
    /// </summary>
    private static readonly HashSet<GH_Document> _subscribedDocuments = new();

    // Store original wire display settings so we can restore them
    private static readonly Dictionary<Guid, GH_ParamWireDisplay> _originalDisplays = new();

    /// <summary>
    /// Initial load: hook into the current canvas and document events.
    /// </summary>
    public static void Enable()
    {
        var canvas = Instances.ActiveCanvas;
        // Only the document shown on the canvas right now is subscribed here; documents opened
        // later arrive through OnDocumentAdded.
        if (canvas?.Document != null)
            SubscribeToDocument(canvas.Document);

        Instances.DocumentServer.DocumentAdded += OnDocumentAdded;
        Instances.DocumentServer.DocumentRemoved += OnDocumentRemoved;

        if (canvas != null)
            canvas.MouseUp += OnCanvasMouseUp;

        ProcessCurrentDocument();
    }

    /// <summary>
    /// Public entry point: full-scan processing of the current canvas document.
    /// </summary>
    public static void ProcessCurrentDocument()
    {
        var doc = Instances.ActiveCanvas?.Document;
        if (doc != null)
            ProcessAllWires(doc);
    }

    // =========================================================================
    //  Document-level hooks: catch newly opened / closed documents
    // =========================================================================

    /// <summary>
    /// Disable/unload: unsubscribe everything, restore original wire displays, and clean up.
    /// </summary>
    public static void Disable()
    {
        Instances.DocumentServer.DocumentAdded -= OnDocumentAdded;
        Instances.DocumentServer.DocumentRemoved -= OnDocumentRemoved;
        var canvas = Instances.ActiveCanvas;
        if (canvas != null) canvas.MouseUp -= OnCanvasMouseUp;

        // Restoring runs before unsubscribing because RestoreAllWires searches the subscribed
        // documents, and UnsubscribeAll empties that set.
        RestoreAllWires();
        UnsubscribeAll();
    }

    private static void OnDocumentAdded(GH_DocumentServer sender, GH_Document doc)
    {
        if (doc == null) return;
        // A document opened while the feature is off is neither subscribed nor scanned, so its own
        // later events never trigger a scan; only canvas mouse-ups or ProcessCurrentDocument calls
        // reach it.
        if (!WireDisplayConfig.Enabled) return;

        SubscribeToDocument(doc);
        ProcessAllWires(doc);
    }

    private static void OnDocumentRemoved(GH_DocumentServer sender, GH_Document doc)
    {
        if (doc != null)
            UnsubscribeFromDocument(doc);
    }

    // =========================================================================
    //  Per-document event wiring
    // =========================================================================

    private static void SubscribeToDocument(GH_Document doc)
    {
        // Add returns false for a document already in the set, so repeated calls leave a single
        // set of handlers.
        if (!_subscribedDocuments.Add(doc)) return;

        doc.ObjectsAdded += OnDocumentObjectsChanged;
        doc.ObjectsDeleted += OnDocumentObjectsChanged;
        doc.SolutionEnd += OnSolutionEnd;
    }

    private static void UnsubscribeFromDocument(GH_Document doc)
    {
        if (!_subscribedDocuments.Remove(doc)) return;

        doc.ObjectsAdded -= OnDocumentObjectsChanged;
        doc.ObjectsDeleted -= OnDocumentObjectsChanged;
        doc.SolutionEnd -= OnSolutionEnd;
    }

    private static void UnsubscribeAll()
    {
        // Handlers are detached here without calling UnsubscribeFromDocument, because removing
        // from the set while enumerating it would throw.
        foreach (var doc in _subscribedDocuments)
        {
            doc.ObjectsAdded -= OnDocumentObjectsChanged;
            doc.ObjectsDeleted -= OnDocumentObjectsChanged;
            doc.SolutionEnd -= OnSolutionEnd;
        }
        _subscribedDocuments.Clear();
    }

    // =========================================================================
    //  Event handlers: trigger wire processing
    // =========================================================================

    private static void OnDocumentObjectsChanged(object sender, GH_DocObjectEventArgs e)
    {
        if (_isProcessing) return;
        if (!WireDisplayConfig.Enabled) return;
        if (sender is GH_Document doc)
            ProcessAllWires(doc);
    }

    private static void OnSolutionEnd(object sender, GH_SolutionEventArgs e)
    {
        if (_isProcessing) return;
        if (!WireDisplayConfig.Enabled) return;
        if (sender is GH_Document doc)
            ProcessAllWires(doc);
    }

    private static void OnCanvasMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        if (e.Button != System.Windows.Forms.MouseButtons.Left) return;
        if (!WireDisplayConfig.Enabled) return;
        // Only Alt held alone skips the rescan; Alt together with another modifier fails the
        // equality test and still rescans.
        if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Alt) return;
        ProcessCurrentDocument();
    }

    // =========================================================================
    //  Core: process all wires based on length thresholds
    // =========================================================================

    private static void ProcessAllWires(GH_Document doc)
    {
        if (doc == null || _isProcessing) return;

        // The flag is cleared in finally, so an exception in the middle of a scan does not leave
        // every later event ignored.
        _isProcessing = true;
        try
        {
            double faintThreshold = WireDisplayConfig.FaintThreshold;
            double hiddenThreshold = WireDisplayConfig.HiddenThreshold;

            // Shared across the whole scan, so a parameter reached twice is handled only on its
            // first visit. For example, it may be reached once as a document object and once
            // through a component.
            var processedTargets = new HashSet<Guid>();

            foreach (var obj in doc.Objects)
            {
                // Handle Param objects directly (Panels, etc.)
                if (obj is IGH_Param param)
                {
                    // Outputs go through the same check, which looks only at incoming sources, so
                    // an output is handled only if something feeds it.
                    ProcessParam(param, faintThreshold, hiddenThreshold, doc, processedTargets);
                }

                // Handle Component objects - process their inputs and outputs
                if (obj is IGH_Component component)
                {
                    foreach (IGH_Param input in component.Params.Input)
                        ProcessParam(input, faintThreshold, hiddenThreshold, doc, processedTargets);

                    foreach (IGH_Param output in component.Params.Output)
                        ProcessParam(output, faintThreshold, hiddenThreshold, doc, processedTargets);
                }
            }
        }
        finally
        {
            _isProcessing = false;
        }

        // The refresh runs after the flag is cleared, even when nothing changed, and it targets
        // the active canvas, which may show a different document than doc.
        Instances.ActiveCanvas?.Refresh();
    }

    private static void ProcessParam(
        IGH_Param param,
        double faintThreshold,
        double hiddenThreshold,
        GH_Document doc,
        HashSet<Guid> processedTargets)
    {
        // A parameter with no incoming wires keeps its current display and is not marked as
        // processed.
        if (param == null || param.SourceCount == 0)
            return;

        // Skip if we've already processed this parameter
        if (!processedTargets.Add(param.InstanceGuid))
            return;

        // Calculate the maximum wire length among all connections to this parameter
        double maxLength = 0;
        for (int i = 0; i < param.SourceCount; i++)
        {
            double length = CalculateWireLength(param.Sources[i], param);
            if (length > maxLength)
                maxLength = length;
        }

        // Determine display mode based on thresholds
        GH_ParamWireDisplay displayMode;
        // With thresholds of 300 (faint) and 800 (hidden), a longest wire of 500 gives faint, 900
        // gives hidden, and exactly 300 stays default, since both tests are strict. If the faint
        // threshold is not below the hidden one, faint is never chosen.
        if (maxLength > hiddenThreshold)
            displayMode = GH_ParamWireDisplay.hidden;
        else if (maxLength > faintThreshold)
            displayMode = GH_ParamWireDisplay.faint;
        else
            displayMode = GH_ParamWireDisplay.@default;

        // Apply the display mode if it has changed
        if (param.WireDisplay != displayMode)
        {
            // Store original value before changing
            if (!_originalDisplays.ContainsKey(param.InstanceGuid))
            {
                // Only the first value is kept, so later changes by this code never overwrite what
                // Disable restores.
                _originalDisplays[param.InstanceGuid] = param.WireDisplay;
            }

            var record = new GH_UndoRecord("Wire Display by Length");
            // The undo action is built before the assignment below, so it captures the setting to
            // return to.
            record.AddAction(new GH_WireDisplayAction(param));
            doc.UndoServer.PushUndoRecord(record);

            param.WireDisplay = displayMode;
        }
    }

    private static void RestoreAllWires()
    {
        if (_originalDisplays.Count == 0)
            return;

        // A stored GUID does not say which document holds the parameter. So every subscribed
        // document and the active one are searched, and each stored value is applied wherever
        // FindObject finds its GUID.
        var docsToRestore = new HashSet<GH_Document>(_subscribedDocuments);
        var activeDoc = Instances.ActiveCanvas?.Document;
        if (activeDoc != null)
            docsToRestore.Add(activeDoc);

        foreach (var doc in docsToRestore)
        {
            foreach (var kvp in _originalDisplays)
            {
                var param = doc.FindObject(kvp.Key, false) as IGH_Param;
                if (param != null)
                {
                    param.WireDisplay = kvp.Value;
                }
            }
        }

        // Clearing lets a later Enable record fresh original values.
        _originalDisplays.Clear();
        Instances.ActiveCanvas?.Refresh();
    }

    /// <summary>
    /// Calculate the length of a wire between source output and target input.
    /// </summary>
    private static double CalculateWireLength(IGH_Param source, IGH_Param target)
    {
        // A missing attribute object counts as zero length, which never exceeds a threshold of
        // zero or more.
        if (source?.Attributes == null || target?.Attributes == null)
            return 0;

        // The length is measured straight from the source's output grip to the target's input grip
        // in canvas coordinates, whatever curve the wire is drawn with. For example, grips at
        // (0,0) and (300,400) give 500.
        PointF sourcePoint = source.Attributes.OutputGrip;
        PointF targetPoint = target.Attributes.InputGrip;

        double dx = targetPoint.X - sourcePoint.X;
        double dy = targetPoint.Y - sourcePoint.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }
}
