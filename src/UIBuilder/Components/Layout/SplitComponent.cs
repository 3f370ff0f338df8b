/*
 * Builds a SplitElement from two child inputs, a ratio and an orientation flag. Each child goes
 * through UnwrapElement separately, so either side can become null on its own when its input is
 * not an element. The ratio is passed on unclamped; the 0–1 range appears only in the parameter
 * description.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Bedrock.UIBuilder.Elements;
using Bedrock.UIBuilder.Elements.Containers;

namespace Bedrock.UIBuilder.Components.Layout
{
    public class SplitComponent : GH_Component
    {
        public SplitComponent() : base(
            "Split",
            "Split",
            "Two-pane split with proportional divider",
            "Grove",
            "Layout")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("First", "A", "Left/Top child element", GH_ParamAccess.item);
            pManager.AddGenericParameter("Second", "B", "Right/Bottom child element", GH_ParamAccess.item);
            pManager.AddNumberParameter("Ratio", "R", "Split ratio (0–1)", GH_ParamAccess.item, 0.5);
            // Here 1 means Vertical and every other integer means Horizontal. This is the reverse
            // of StackComponent's mapping, where 1 means Horizontal.
            pManager.AddIntegerParameter("Orientation", "O", "0 = Horizontal, 1 = Vertical", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "Split element", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object first = null;
            object second = null;
            double ratio = 0.5;
            int orientation = 0;

            DA.GetData(0, ref first);
            DA.GetData(1, ref second);
            // A ratio such as 1.4 or -0.2 is not corrected here and reaches SplitElement as it is.
            DA.GetData(2, ref ratio);
            DA.GetData(3, ref orientation);

            var element = new SplitElement
            {
                First = UnwrapElement(first),
                Second = UnwrapElement(second),
                Ratio = ratio,
                Orientation = orientation == 1 ? SplitOrientation.Vertical : SplitOrientation.Horizontal
            };

            DA.SetData(0, element);
        }

        /// <summary>
        /// Returns the object itself when it is an IElement, or the value inside a GH_ObjectWrapper
        /// when that is an IElement. For anything else, including null, it returns null.
        /// </summary>
        private static IElement UnwrapElement(object obj)
        {
            if (obj is IElement e) return e;
            if (obj is GH_ObjectWrapper wrapper && wrapper.Value is IElement w)
                return w;
            return null;
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Keep this Guid fixed, because saved definitions find the component by it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-1003-4000-8000-000000000003");

        protected override Bitmap Icon => null;
    }
}
