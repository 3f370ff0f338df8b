/*
 * Collects three radius ratios and a label colour into a PieSettings object, which ThemeComponent
 * reads from its Pie input. Each value passes through unchanged, so whatever the inputs hold
 * reaches the settings object directly.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Styles;

namespace Bedrock.UIBuilder.Components.Style
{
    public class PieStyleComponent : GH_Component
    {
        public PieStyleComponent() : base(
            "PieStyle",
            "Pie Style",
            "Pie/donut geometry settings",
            "Grove",
            "Style")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Nothing here checks that the inner radius stays below the outer one, or that either
            // value lies within 0–1.
            pManager.AddNumberParameter("InnerRadius", "IR", "Inner radius ratio (0–1)", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("OuterRadius", "OR", "Outer radius ratio (0–1)", GH_ParamAccess.item, 1.0);
            // The default of 1.15 is larger than the outer default of 1.0, and no range is
            // enforced on this value either.
            pManager.AddNumberParameter("LabelRadius", "LR", "Label radius ratio", GH_ParamAccess.item, 1.15);
            pManager.AddColourParameter("LabelColor", "LC", "Label text color", GH_ParamAccess.item, Color.Black);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("PieSettings", "PS", "Pie settings", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These locals repeat the registered defaults, so a failed GetData still leaves
            // defined values.
            double innerRadius = 0.0;
            double outerRadius = 1.0;
            double labelRadius = 1.15;
            Color labelColor = Color.Black;

            DA.GetData(0, ref innerRadius);
            DA.GetData(1, ref outerRadius);
            DA.GetData(2, ref labelRadius);
            // Color is a struct, so labelColor always holds a value, and Black remains if the read
            // fails.
            DA.GetData(3, ref labelColor);

            var settings = new PieSettings
            {
                InnerRadius = innerRadius,
                OuterRadius = outerRadius,
                LabelRadius = labelRadius,
                LabelColor = labelColor
            };
            DA.SetData(0, settings);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Keep this Guid fixed, because saved definitions find the component by it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-1005-4000-8000-000000000004");

        protected override Bitmap Icon => null;
    }
}
