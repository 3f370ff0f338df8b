/*
 * Builds a NumericStepperElement on each solve from minimum, maximum, increment, starting value
 * and decimal places. The values are copied unchanged, and every solve outputs a new element.
 */
using System;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Inputs;

namespace Bedrock.UIBuilder.Components.Inputs
{
    public class NumericStepperComponent : GH_Component
    {
        public NumericStepperComponent() : base("NumericStepper", "Numeric", "Numeric up/down spinner element", "Grove", "Input") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Min", "Min", "Minimum value", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Max", "Max", "Maximum value", GH_ParamAccess.item, 100);
            pManager.AddNumberParameter("Increment", "I", "Step increment", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Default", "D", "Default value", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("DecimalPlaces", "DP", "Number of decimal places", GH_ParamAccess.item, 2);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "NumericStepper element", GH_ParamAccess.item);
        }

        /// <summary>
        /// The locals mirror the parameter defaults: 0, 100, 1, 0 and 2. No ordering or clamping is
        /// applied here, so Min 10, Max 5 and Value 50 reach the element exactly as given.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double min = 0, max = 100, inc = 1, val = 0;
            int dp = 2;
            DA.GetData(0, ref min);
            DA.GetData(1, ref max);
            DA.GetData(2, ref inc);
            DA.GetData(3, ref val);
            DA.GetData(4, ref dp);
            var element = new NumericStepperElement { Min = min, Max = max, Increment = inc, Value = val, DecimalPlaces = dp };
            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new("A1B2C3D4-1001-4000-8000-000000000007");
        protected override System.Drawing.Bitmap Icon => null;
    }
}
