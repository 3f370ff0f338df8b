/*
 * Places one child element in a ScrollElement and outputs it. The child may arrive bare or inside
 * a GH_ObjectWrapper. Any other input still yields a ScrollElement, with a null Child and no
 * runtime message.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Bedrock.UIBuilder.Elements;
using Bedrock.UIBuilder.Elements.Containers;

namespace Bedrock.UIBuilder.Components.Layout
{
    public class ScrollComponent : GH_Component
    {
        public ScrollComponent() : base(
            "Scroll",
            "Scroll",
            "Scrollable wrapper for overflow content",
            "Grove",
            "Layout")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Child", "C", "Child element", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "Scroll element", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object childObj = null;
            // The return value is ignored, so an unconnected input simply leaves childObj null.
            DA.GetData(0, ref childObj);

            IElement child = null;
            // This is the same bare-or-wrapped test that GroupComponent uses, and it should stay
            // in step with that component.
            if (childObj is IElement e)
                child = e;
            else if (childObj is GH_ObjectWrapper wrapper && wrapper.Value is IElement w)
                child = w;

            var element = new ScrollElement
            {
                Child = child
            };

            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Keep this Guid fixed, because saved definitions find the component by it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-1003-4000-8000-000000000005");

        protected override Bitmap Icon => null;
    }
}
