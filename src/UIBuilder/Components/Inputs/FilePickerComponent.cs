/*
 * Builds a FilePickerElement on each solve from a filter string and a starting directory. Both
 * texts are copied straight into the element, and every solve outputs a new element.
 */
using System;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Inputs;

namespace Bedrock.UIBuilder.Components.Inputs
{
    public class FilePickerComponent : GH_Component
    {
        public FilePickerComponent() : base("FilePicker", "File Pick", "File/folder browser dialog element", "Grove", "Input") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Filter", "F", "File filter (e.g. '*.txt')", GH_ParamAccess.item, "");
            pManager.AddTextParameter("InitialDirectory", "D", "Initial directory path", GH_ParamAccess.item, "");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "FilePicker element", GH_ParamAccess.item);
        }

        /// <summary>
        /// Both strings start empty, matching the parameter defaults. A failed read therefore
        /// leaves Filter and InitialDirectory as "" rather than null.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string filter = "", dir = "";
            DA.GetData(0, ref filter);
            DA.GetData(1, ref dir);
            var element = new FilePickerElement { Filter = filter, InitialDirectory = dir };
            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new("A1B2C3D4-1001-4000-8000-000000000009");
        protected override System.Drawing.Bitmap Icon => null;
    }
}
