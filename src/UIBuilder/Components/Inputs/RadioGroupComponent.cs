/*
 * Builds a RadioGroupElement on each solve from a list of labels and an initial selected index.
 * The component keeps no state, and every solve outputs a new element.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Inputs;

namespace Bedrock.UIBuilder.Components.Inputs
{
    public class RadioGroupComponent : GH_Component
    {
        public RadioGroupComponent() : base("RadioGroup", "Radio", "Mutually exclusive radio button list element", "Grove", "Input") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Items", "I", "List of radio button labels", GH_ParamAccess.list);
            pManager.AddIntegerParameter("SelectedIndex", "S", "Initially selected index", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "RadioGroup element", GH_ParamAccess.item);
        }

        /// <summary>
        /// The selected index is passed without being compared to the number of labels. An empty
        /// list gives an element with no items and SelectedIndex 0.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var items = new List<string>();
            int selected = 0;
            DA.GetDataList(0, items);
            DA.GetData(1, ref selected);
            var element = new RadioGroupElement { Items = items, SelectedIndex = selected };
            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new("A1B2C3D4-1001-4000-8000-000000000006");
        protected override System.Drawing.Bitmap Icon => null;
    }
}
