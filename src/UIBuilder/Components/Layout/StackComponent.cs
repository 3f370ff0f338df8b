/*
 * Builds a StackElement from a list of children, an orientation flag, optional relative sizes and
 * a spacing value. Children are filtered to elements given bare or inside a GH_ObjectWrapper. The
 * relative sizes and spacing are passed on unchanged. Orientation 1 selects Horizontal; all other
 * values select Vertical.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Bedrock.UIBuilder.Elements;
using Bedrock.UIBuilder.Elements.Containers;

namespace Bedrock.UIBuilder.Components.Layout
{
    public class StackComponent : GH_Component
    {
        public StackComponent() : base(
            "Stack",
            "Stack",
            "Linear layout — vertical or horizontal",
            "Grove",
            "Layout")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Children", "C", "Child elements", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Orientation", "O", "0 = Vertical, 1 = Horizontal", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("RelativeSizes", "RS", "Relative sizes for children", GH_ParamAccess.list);
            pManager.AddNumberParameter("Spacing", "S", "Spacing between children", GH_ParamAccess.item, 6.0);
            // RelativeSizes at index 2 is the only input marked optional, so the component still
            // solves without it and the sizes list stays empty.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "Stack element", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var children = new List<object>();
            int orientation = 0;
            // The list starts empty so that an unconnected RelativeSizes input yields an empty
            // list rather than null.
            var relativeSizes = new List<double>();
            double spacing = 6.0;

            DA.GetDataList(0, children);
            DA.GetData(1, ref orientation);
            // The count of sizes is not matched against the count of kept children. Three children
            // with two sizes reach StackElement as they are.
            DA.GetDataList(2, relativeSizes);
            DA.GetData(3, ref spacing);

            var childElements = new List<IElement>();
            // Non-element items are skipped without a message, so the child count can be lower
            // than the input count.
            foreach (var obj in children)
            {
                if (obj is IElement c)
                    childElements.Add(c);
                else if (obj is GH_ObjectWrapper wrapper && wrapper.Value is IElement w)
                    childElements.Add(w);
            }

            var element = new StackElement
            {
                Children = childElements,
                Orientation = orientation == 1 ? StackOrientation.Horizontal : StackOrientation.Vertical,
                RelativeSizes = relativeSizes,
                Spacing = spacing
            };

            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Keep this Guid fixed, because saved definitions find the component by it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-1003-4000-8000-000000000001");

        protected override Bitmap Icon => null;
    }
}
