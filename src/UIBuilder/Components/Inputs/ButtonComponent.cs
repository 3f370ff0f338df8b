/*
 * Grasshopper component that reads a label and an integer mode and outputs one ButtonElement. The
 * registration order fixes the input indices 0 and 1 that SolveInstance reads, so reordering the
 * inputs means changing both methods together.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Inputs;

namespace Bedrock.UIBuilder.Components.Inputs
{
    public class ButtonComponent : GH_Component
    {
        public ButtonComponent() : base(
            "Button",
            "Button",
            "Push button input element",
            "Grove",
            "Input")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Label", "L", "Button label", GH_ParamAccess.item, "Button");
            // Only the value 1 means Toggle. Every other integer, such as 0, 2 or -1, maps to
            // Click in SolveInstance.
            pManager.AddIntegerParameter("Mode", "M", "0 = Click, 1 = Toggle", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "Button element", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These locals repeat the registered defaults, so a failed GetData leaves a usable
            // label and mode.
            string label = "Button";
            int mode = 0;

            DA.GetData(0, ref label);
            DA.GetData(1, ref mode);

            var element = new ButtonElement
            {
                Label = label,
                Mode = mode == 1 ? ButtonMode.Toggle : ButtonMode.Click
            };

            DA.SetData(0, element);
        }

        /// <summary>
        /// GH_Exposure.hidden keeps the component off the Grasshopper toolbar, although existing
        /// instances still solve.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Grasshopper uses ComponentGuid to recognise this component in saved definitions, so the
        /// value must stay fixed and distinct from the other components' Guids.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-1001-4000-8000-000000000002");

        protected override Bitmap Icon => null;
    }
}
