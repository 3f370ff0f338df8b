/*
 * Builds a ToggleElement on each solve from a label and a default on or off state. The component
 * keeps no state, and every solve outputs a new element.
 */
using System;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Inputs;

namespace Bedrock.UIBuilder.Components.Inputs
{
    public class ToggleComponent : GH_Component
    {
        public ToggleComponent() : base("Toggle", "Toggle", "On/off switch control element", "Grove", "Input") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Label", "L", "Toggle label", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Default", "D", "Default on/off state", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "Toggle element", GH_ParamAccess.item);
        }

        /// <summary>
        /// The locals match the parameter defaults, so a failed read yields an element with an
        /// empty label and IsOn false.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string label = "";
            bool def = false;
            DA.GetData(0, ref label);
            DA.GetData(1, ref def);
            var element = new ToggleElement { Label = label, IsOn = def };
            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new("A1B2C3D4-1001-4000-8000-000000000010");
        protected override System.Drawing.Bitmap Icon => null;
    }
}
