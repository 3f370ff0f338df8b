/*
 * Draws in a fixed green, after Rhino's own objects, the data of selected canvas objects whose
 * preview is hidden. Shaded meshes and breps, curves, lines and points are drawn; other value
 * types are skipped. A single instance serves all views.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;

namespace Bedrock.PreviewSelected
{
    /// <summary>
    /// While enabled, draws in the Rhino views the output geometry of the selected canvas objects
    /// whose own preview is off.
    /// </summary>
    internal sealed class PreviewSelectedConduit : DisplayConduit
    {
        public static PreviewSelectedConduit Instance { get; } = new PreviewSelectedConduit();

        private static readonly Color PreviewColour = Color.FromArgb(255, 60, 160, 60);

        private PreviewSelectedConduit() { }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            var doc = Instances.ActiveCanvas?.Document;
            if (doc == null) return;

            // A transparency of 0.3 leaves the shaded surfaces partly see-through.
            var material = new DisplayMaterial(PreviewColour, 0.3);
            foreach (var obj in doc.SelectedObjects())
            {
                if (obj is not IGH_PreviewObject { Hidden: true }) continue;
                // A component contributes all its outputs; any other selected object is treated as
                // a single parameter and drawn from its own data.
                var outputs = obj is IGH_Component comp ? comp.Params.Output : new List<IGH_Param> { (IGH_Param)obj };
                // AllData(true) skips null items across every branch.
                foreach (var goo in outputs.SelectMany(o => o.VolatileData.AllData(true)))
                {
                    // ScriptVariable unwraps the goo to its Rhino value for the type match.
                    switch (goo.ScriptVariable())
                    {
                        case Rhino.Geometry.Mesh mesh: e.Display.DrawMeshShaded(mesh, material); break;
                        case Rhino.Geometry.Brep brep: e.Display.DrawBrepShaded(brep, material); break;
                        case Rhino.Geometry.Curve curve: e.Display.DrawCurve(curve, PreviewColour, 2); break;
                        case Rhino.Geometry.Line line: e.Display.DrawLine(line, PreviewColour, 2); break;
                        case Rhino.Geometry.Point3d point: e.Display.DrawPoint(point, PreviewColour); break;
                    }
                }
            }
        }
    }
}
