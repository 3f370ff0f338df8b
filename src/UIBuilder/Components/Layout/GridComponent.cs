/*
 * Collects any number of child elements, plus column, row and spacing values, into one
 * GridElement. Children arrive as untyped objects, so SolveInstance keeps only those that are an
 * IElement or hold one inside a GH_ObjectWrapper. Other items are dropped without a message.
 * Columns, rows and spacing are passed on as given, with no check against the number of kept
 * children.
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
    public class GridComponent : GH_Component
    {
        public GridComponent() : base(
            "Grid",
            "Grid",
            "Uniform R×C grid layout",
            "Grove",
            "Layout")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Children", "C", "Child elements", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Columns", "Col", "Number of columns", GH_ParamAccess.item, 2);
            pManager.AddIntegerParameter("Rows", "Row", "Number of rows", GH_ParamAccess.item, 2);
            pManager.AddNumberParameter("Spacing", "S", "Spacing between cells", GH_ParamAccess.item, 6.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "Grid element", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The list is typed as object because the generic parameter can deliver both bare
            // elements and wrapped values.
            var children = new List<object>();
            int cols = 2;
            int rows = 2;
            double spacing = 6.0;

            DA.GetDataList(0, children);
            DA.GetData(1, ref cols);
            DA.GetData(2, ref rows);
            DA.GetData(3, ref spacing);

            var childElements = new List<IElement>();
            // Kept children keep their input order. For example, [elementA, 3.0,
            // wrapper(elementB)] gives [elementA, elementB].
            foreach (var obj in children)
            {
                if (obj is IElement c)
                    childElements.Add(c);
                else if (obj is GH_ObjectWrapper wrapper && wrapper.Value is IElement w)
                    childElements.Add(w);
            }

            // Columns and Rows are not clamped here, so zero or negative counts reach GridElement
            // unchanged.
            var element = new GridElement
            {
                Children = childElements,
                Columns = cols,
                Rows = rows,
                Spacing = spacing
            };

            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Keep this Guid fixed, because saved definitions find the component by it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-1003-4000-8000-000000000002");

        protected override Bitmap Icon => null;
    }
}
