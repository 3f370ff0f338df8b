/*
 * Builds a Range2DElement on each solve from an X interval, a Y interval and a default point. Only
 * the point's X and Y become the element's starting value. The intervals are passed unchanged, and
 * every solve outputs a new element.
 */
using System;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Inputs;

namespace Bedrock.UIBuilder.Components.Inputs
{
    public class Range2DComponent : GH_Component
    {
        public Range2DComponent() : base("Range2D", "Range 2D", "Two-dimensional trackpad-style input element", "Grove", "Input") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntervalParameter("XRange", "X", "X-axis range", GH_ParamAccess.item, new Rhino.Geometry.Interval(0, 1));
            pManager.AddIntervalParameter("YRange", "Y", "Y-axis range", GH_ParamAccess.item, new Rhino.Geometry.Interval(0, 1));
            pManager.AddPointParameter("Default", "D", "Default value as point (X, Y)", GH_ParamAccess.item, new Rhino.Geometry.Point3d(0.5, 0.5, 0));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "Range2D element", GH_ParamAccess.item);
        }

        /// <summary>
        /// The locals repeat the parameter defaults, so failed reads still give two 0 to 1
        /// intervals and a starting value of (0.5, 0.5).
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var xRange = new Rhino.Geometry.Interval(0, 1);
            var yRange = new Rhino.Geometry.Interval(0, 1);
            var defaultPt = new Rhino.Geometry.Point3d(0.5, 0.5, 0);
            DA.GetData(0, ref xRange);
            DA.GetData(1, ref yRange);
            DA.GetData(2, ref defaultPt);
            // The default point is not checked against the intervals.
            var element = new Range2DElement
            {
                XRange = xRange,
                YRange = yRange,
                Value = new Rhino.Geometry.Point2d(defaultPt.X, defaultPt.Y)
            };
            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new("A1B2C3D4-1001-4000-8000-000000000011");
        protected override System.Drawing.Bitmap Icon => null;
    }
}
