/*
 * Finds the object under a canvas point and replaces the selection with that object and everything
 * one wire away from it. For a component, it adds the owners of the sources feeding its inputs and
 * of the recipients of its outputs. For a standalone param, it adds the owners on both of its
 * sides. Owners are resolved to top-level document objects, so a component's input counts as the
 * component itself, and the HashSet keeps each object only once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using System.Windows.Forms;

namespace Bedrock.Commands
{
    public static class SelectConnectedCommand
    {
        /// <summary>
        /// Returns true if the given canvas point falls on a non-group document object.
        /// </summary>
        public static bool HitsObject(GH_Document doc, PointF canvasPoint)
        {
            return FindObjectAt(doc, canvasPoint) != null;
        }

        /// <summary>
        /// Clears the current canvas selection and selects the object under the cursor
        /// plus every component and param that is directly connected to it — one wire hop only.
        /// </summary>
        public static void Execute(GH_Document doc, PointF canvasPoint)
        {
            var hitObj = FindObjectAt(doc, canvasPoint);
            if (hitObj == null) return;

            var result = new HashSet<IGH_DocumentObject> { hitObj };
            CollectDirectNeighbours(hitObj, result);

            doc.DeselectAll();
            foreach (var obj in result)
                obj.Attributes.Selected = true;

            Instances.ActiveCanvas?.Refresh();
        }

        // ── Hit-testing ───────────────────────────────────────────────────────

        private static IGH_DocumentObject FindObjectAt(GH_Document doc, PointF point)
        {
            // The loop walks from the last object to the first, so where bounds overlap the object
            // later in the document list wins. Groups are skipped because a group's bounds
            // surround its members and would otherwise capture the click.
            for (int i = doc.ObjectCount - 1; i >= 0; i--)
            {
                var obj = doc.Objects[i];
                if (obj is GH_Group) continue;
                if (obj.Attributes.Bounds.Contains(point))
                    return obj;
            }
            return null;
        }

        // ── Neighbour collection ──────────────────────────────────────────────

        private static void CollectDirectNeighbours(IGH_DocumentObject obj, HashSet<IGH_DocumentObject> result)
        {
            if (obj is IGH_Component comp)
            {
                foreach (var param in comp.Params.Input)
                    AddSourceOwners(param, result);

                foreach (var param in comp.Params.Output)
                    AddRecipientOwners(param, result);
            }
            else if (obj is IGH_Param param)
            {
                AddSourceOwners(param, result);
                AddRecipientOwners(param, result);
            }
        }

        private static void AddSourceOwners(IGH_Param param, HashSet<IGH_DocumentObject> result)
        {
            foreach (var src in param.Sources)
            {
                // GetTopLevel maps a component's input or output param to its owning component and
                // a floating param to itself. The null-conditionals skip any wire end that has no
                // attributes.
                var owner = src.Attributes?.GetTopLevel?.DocObject;
                if (owner != null) result.Add(owner);
            }
        }

        private static void AddRecipientOwners(IGH_Param param, HashSet<IGH_DocumentObject> result)
        {
            foreach (var rec in param.Recipients)
            {
                var owner = rec.Attributes?.GetTopLevel?.DocObject;
                if (owner != null) result.Add(owner);
            }
        }
    }
}
