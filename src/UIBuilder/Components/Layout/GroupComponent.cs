/*
 * Wraps at most one child element, together with a title, in a GroupElement. The child may arrive
 * bare or inside a GH_ObjectWrapper. If neither matches, or nothing is connected, the group is
 * still output, with a null Child.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Bedrock.UIBuilder.Elements;
using Bedrock.UIBuilder.Elements.Containers;

namespace Bedrock.UIBuilder.Components.Layout
{
    public class GroupComponent : GH_Component
    {
        public GroupComponent() : base(
            "Group",
            "Group",
            "Visual border + label around content",
            "Grove",
            "Layout")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Child", "C", "Child element", GH_ParamAccess.item);
            pManager.AddTextParameter("Title", "T", "Group title", GH_ParamAccess.item, "");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "Group element", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object childObj = null;
            // The empty-string default here matches the registered default for Title.
            string title = "";

            DA.GetData(0, ref childObj);
            DA.GetData(1, ref title);

            // Child stays null for any non-element input, and no runtime message is raised.
            IElement child = null;
            if (childObj is IElement e)
                child = e;
            else if (childObj is GH_ObjectWrapper wrapper && wrapper.Value is IElement w)
                child = w;

            // A GroupElement is output even when child is null, so downstream code receives an
            // empty group rather than nothing.
            var element = new GroupElement
            {
                Child = child,
                Title = title
            };

            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Keep this Guid fixed, because saved definitions find the component by it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-1003-4000-8000-000000000006");

        protected override Bitmap Icon => null;
    }
}
