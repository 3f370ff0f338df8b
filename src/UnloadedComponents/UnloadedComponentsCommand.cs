using System.Collections.Generic;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using System;
using System.Linq;

namespace Bedrock.UnloadedComponents;

/// <summary>
/// Process-level actions for finding, navigating, and removing unloaded components.
/// </summary>
internal static class UnloadedComponentsCommand
{
    /// <summary>
    /// Scan a document for objects whose types are still placeholders
    /// (i.e. the plugin that provides the component is no longer loaded).
    /// </summary>
    public static List<IGH_DocumentObject> FindUnloaded(GH_Document doc)
    {
        var unloaded = new List<IGH_DocumentObject>();
        if (doc == null) return unloaded;

        foreach (var obj in doc.Objects)
        {
            var typeName = obj.GetType().FullName;
            // Objects are spotted by their runtime type name containing "Placeholder", not by any
            // flag.
            bool isPlaceholder = typeName != null &&
                typeName.Contains("Placeholder");

            if (!isPlaceholder) continue;

            // Even a placeholder is reported only if the component server cannot emit its
            // ComponentGuid, that is, if no loaded type provides it.
            var isLoaded = Instances.ComponentServer.EmitObject(obj.ComponentGuid) != null;
            if (isPlaceholder && !isLoaded)
                unloaded.Add(obj);
        }

        return unloaded;
    }

    /// <summary>
    /// Zoom the active canvas to a specific object (both on and off screen),
    /// deselecting all other objects first.
    /// </summary>
    public static void JumpTo(IGH_DocumentObject obj)
    {
        var canvas = Instances.ActiveCanvas;
        // An object of a document that the canvas does not show is left alone.
        if (canvas?.Document == null || obj?.Attributes == null || obj.OnPingDocument() != canvas.Document) return;

        // Deselect everything, then select only the target.
        canvas.Document.DeselectAll();
        obj.Attributes.Selected = true;

        var bounds = obj.Attributes.Bounds;
        // Adds 200 units of margin round the object, and shrinking the screen port by 5 keeps the
        // framed area off the very edge.
        bounds.Inflate(200, 200);

        var screen = canvas.Viewport.ScreenPort;
        screen.Inflate(-5, -5);

        var view = new GH_NamedView(screen, bounds);
        // Animates the viewport to the named view; 500 is passed as the transition length.
        view.SetToViewport(canvas, 500);
    }

    /// <summary>
    /// Remove an object from the document with a single undo record covering
    /// the wire disconnections (so they can be reconnected later), the group
    /// memberships and the removal itself.
    /// </summary>
    public static void Remove(GH_Document doc, IGH_DocumentObject obj)
    {
        if (doc == null || obj == null) return;

        var wireRecord = new GH_UndoRecord("Remove unloaded component");

        if (obj is IGH_Component comp)
        {
            // --- Handle input parameters ---
            foreach (var input in comp.Params.Input)
            {
                // ToList snapshots each source list because RemoveSource changes it while we
                // iterate.
                foreach (var source in input.Sources.ToList())
                {
                    // An undo action is recorded before each disconnect so that it captures the
                    // wiring as it was before that disconnect.
                    wireRecord.AddAction(new GH_WireAction(input));
                    input.RemoveSource(source);
                }
            }

            // --- Handle output parameters ---
            foreach (var output in comp.Params.Output)
            {
                foreach (var recipient in output.Recipients.ToList())
                {
                    wireRecord.AddAction(new GH_WireAction(recipient));
                    // The wire is removed from the recipient side, so the recipient's state is the
                    // one recorded.
                    recipient.RemoveSource(output);
                }
            }
        }
        else if (obj is IGH_Param parm)
        {
            // --- Handle standalone params (Panels, etc.) ---
            foreach (var source in parm.Sources.ToList())
            {
                wireRecord.AddAction(new GH_WireAction(parm));
                parm.RemoveSource(source);
            }

            foreach (var recipient in parm.Recipients.ToList())
            {
                wireRecord.AddAction(new GH_WireAction(recipient));
                recipient.RemoveSource(parm);
            }
        }

        // Remove from groups
        foreach (var group in doc.Objects.OfType<GH_Group>().ToList())
        {
            // Group membership is stored by instance guid, so the object is removed from every
            // group that lists it, with the group's state recorded first.
            if (group.ObjectIDs.Contains(obj.InstanceGuid))
            {
                wireRecord.AddAction(new GH_GenericObjectAction(group));
                group.RemoveObject(obj.InstanceGuid);
            }
        }

        // Add the object removal action
        wireRecord.AddAction(new GH_RemoveObjectAction(obj));

        // Perform the actual removal
        doc.RemoveObject(obj, false);

        // Record the full undo event in the document
        if (wireRecord.ActionCount > 0)
        {
            // Wire, group and removal actions all go into one record, so a single undo restores
            // the object together with its wires and groups.
            doc.UndoUtil.RecordEvent(wireRecord);
        }
    }
}
