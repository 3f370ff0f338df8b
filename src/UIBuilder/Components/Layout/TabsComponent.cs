/*
 * Pairs a list of tab names with a list of child elements in one TabElement. Children are filtered
 * to IElement values, given bare or wrapped. Names pass through untouched, and the two lists are
 * neither count-checked nor realigned here.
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
    public class TabsComponent : GH_Component
    {
        public TabsComponent() : base(
            "Tabs",
            "Tabs",
            "Tabbed container — one child per named tab",
            "Grove",
            "Layout")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Names", "N", "Tab names", GH_ParamAccess.list);
            pManager.AddGenericParameter("Children", "C", "Child elements (one per tab)", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "Tab element", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var names = new List<string>();
            var children = new List<object>();

            // Names are stored exactly as received, including empty or repeated strings.
            DA.GetDataList(0, names);
            DA.GetDataList(1, children);

            var childElements = new List<IElement>();
            // Dropping an item shifts every later child one index down relative to the names. For
            // example, names [A, B, C] with children [x, 5, y] give Children [x, y], so y sits
            // beside name B.
            foreach (var obj in children)
            {
                if (obj is IElement c)
                    childElements.Add(c);
                else if (obj is GH_ObjectWrapper wrapper && wrapper.Value is IElement w)
                    childElements.Add(w);
            }

            // The TabElement takes both lists directly, so any mismatch in length reaches it
            // unchanged.
            var element = new TabElement
            {
                Names = names,
                Children = childElements
            };

            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Keep this Guid fixed, because saved definitions find the component by it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-1003-4000-8000-000000000004");

        protected override Bitmap Icon => null;
    }
}
