/*
 * Builds a new CheckBoxElement on each solve from a label and a default checked state. There is no
 * state between solves; downstream components receive a fresh element every time.
 */
using System;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Inputs;

namespace Bedrock.UIBuilder.Components.Inputs
{
    public class CheckBoxComponent : GH_Component
    {
        public CheckBoxComponent() : base("CheckBox", "Check Box", "Boolean checkbox input element", "Grove", "Input") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Label", "L", "Checkbox label", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Default", "D", "Default checked state", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "CheckBox element", GH_ParamAccess.item);
        }

        /// <summary>
        /// The locals start at the same values as the parameter defaults: an empty label and
        /// unchecked. Because of this, a failed read still yields a valid element, for example
        /// Label "" with Checked false.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string label = "";
            bool def = false;
            DA.GetData(0, ref label);
            DA.GetData(1, ref def);
            var element = new CheckBoxElement { Label = label, Checked = def };
            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new("A1B2C3D4-1001-4000-8000-000000000004");
        protected override System.Drawing.Bitmap Icon => null;
    }
}
