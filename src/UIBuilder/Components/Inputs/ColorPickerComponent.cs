/*
 * Builds a ColorPickerElement on each solve, using the colour input as its starting colour. The
 * component keeps no state, and every solve outputs a new element.
 */
using System;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Inputs;

namespace Bedrock.UIBuilder.Components.Inputs
{
    public class ColorPickerComponent : GH_Component
    {
        public ColorPickerComponent() : base("ColorPicker", "Color Pick", "Color picker input element", "Grove", "Input") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("Default", "D", "Default color", GH_ParamAccess.item, System.Drawing.Color.White);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "ColorPicker element", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // White here matches the parameter default, so a failed read still produces an element
            // whose colour is White.
            var color = System.Drawing.Color.White;
            DA.GetData(0, ref color);
            var element = new ColorPickerElement { Color = color };
            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new("A1B2C3D4-1001-4000-8000-000000000008");
        protected override System.Drawing.Bitmap Icon => null;
    }
}
