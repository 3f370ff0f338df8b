/*
 * Builds a TextBoxElement on each solve from placeholder text, a multi-line flag and an integer
 * commit-mode code. The code is mapped to the CommitMode enum, and every solve outputs a new
 * element.
 */
using System;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Inputs;

namespace Bedrock.UIBuilder.Components.Inputs
{
    public class TextBoxComponent : GH_Component
    {
        public TextBoxComponent() : base("TextBox", "Text Box", "Text input element", "Grove", "Input") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Placeholder", "P", "Placeholder text", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("IsMultiLine", "ML", "Multi-line text area", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("CommitMode", "C", "0 = Live, 1 = OnReturn", GH_ParamAccess.item, 1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "TextBox element", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string placeholder = "";
            bool multiLine = false;
            // This starts at 1 to match the parameter default, so a failed read gives OnReturn.
            int commitMode = 1;
            DA.GetData(0, ref placeholder);
            DA.GetData(1, ref multiLine);
            DA.GetData(2, ref commitMode);
            var element = new TextBoxElement
            {
                Placeholder = placeholder,
                IsMultiLine = multiLine,
                CommitMode = commitMode == 0 ? CommitMode.Live : CommitMode.OnReturn
            };
            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new("A1B2C3D4-1001-4000-8000-000000000003");
        protected override System.Drawing.Bitmap Icon => null;
    }
}
