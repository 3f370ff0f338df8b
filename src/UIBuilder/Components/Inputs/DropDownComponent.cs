/*
 * Builds a DropDownElement on each solve from a list of item texts and an initial selected index.
 * The component keeps no state, and every solve outputs a new element.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Inputs;

namespace Bedrock.UIBuilder.Components.Inputs
{
    public class DropDownComponent : GH_Component
    {
        public DropDownComponent() : base("DropDown", "Drop Down", "Single-selection dropdown menu element", "Grove", "Input") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Items", "I", "List of items", GH_ParamAccess.list);
            pManager.AddIntegerParameter("SelectedIndex", "S", "Initially selected index", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Element", "E", "DropDown element", GH_ParamAccess.item);
        }

        /// <summary>
        /// The index is passed on without being checked against the item count. An empty item list
        /// gives an element with no items and SelectedIndex 0; items ["A","B"] with index 5 are
        /// passed as they are.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var items = new List<string>();
            int selected = 0;
            DA.GetDataList(0, items);
            DA.GetData(1, ref selected);
            var element = new DropDownElement { Items = items, SelectedIndex = selected };
            DA.SetData(0, element);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new("A1B2C3D4-1001-4000-8000-000000000005");
        protected override System.Drawing.Bitmap Icon => null;
    }
}
