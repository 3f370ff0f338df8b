/*
 * Builds a SliderElement on each solve from a label, minimum, maximum, step, default value and an
 * integer orientation code. The numeric values are copied unchanged. The orientation integer is
 * mapped to the SliderOrientation enum, and every solve outputs a new element.
 */
using System;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Inputs;

namespace Bedrock.UIBuilder.Components.Inputs
{
    public class SliderComponent : GH_Component
    {
        public SliderComponent() : base("Slider", "Slider", "Numeric slider input element", "Grove", "Input") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Label", "L", "Slider label", GH_ParamAccess.item, "");
            pManager.AddNumberParameter("Min", "Min", "Minimum value", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Max", "Max", "Maximum value", GH_ParamAccess.item, 100);
            pManager.AddNumberParameter("Step", "S", "Step increment", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Default", "D", "Default value", GH_ParamAccess.item, 50);
            pManager.AddIntegerParameter("Orientation", "O", "0 = Horizontal, 1 = Vertical", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "Slider element", GH_ParamAccess.item);
        }

        /// <summary>
        /// The locals mirror the parameter defaults, so a failed read yields Label "", range 0 to
        /// 100, step 1 and value 50. The value is not clamped into the range.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string label = "";
            double min = 0, max = 100, step = 1, def = 50;
            int orientation = 0;
            DA.GetData(0, ref label);
            DA.GetData(1, ref min);
            DA.GetData(2, ref max);
            DA.GetData(3, ref step);
            DA.GetData(4, ref def);
            DA.GetData(5, ref orientation);

            var element = new SliderElement
            {
                Label = label,
                Min = min,
                Max = max,
                Step = step,
                Value = def,
                Orientation = orientation == 1 ? SliderOrientation.Vertical : SliderOrientation.Horizontal
            };
            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new("A1B2C3D4-1001-4000-8000-000000000001");
        protected override System.Drawing.Bitmap Icon => null;
    }
}
