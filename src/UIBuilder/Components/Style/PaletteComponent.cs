/*
 * Packs a seed, three variation ranges and a list of base colours into a PaletteSettings object
 * for the theme's Palette input. No colours are generated here; the values are only collected and
 * passed on. Teal and Coral are substituted when no base colour arrives.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Styles;

namespace Bedrock.UIBuilder.Components.Style
{
    public class PaletteComponent : GH_Component
    {
        public PaletteComponent() : base(
            "Palette",
            "Palette",
            "HSL-based colour palette definition",
            "Grove",
            "Style")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Seed", "S", "Random seed", GH_ParamAccess.item, 42);
            pManager.AddNumberParameter("HueRange", "H", "Hue variation range", GH_ParamAccess.item, 0.3);
            pManager.AddNumberParameter("SatRange", "Sat", "Saturation variation range", GH_ParamAccess.item, 0.2);
            pManager.AddNumberParameter("LumRange", "L", "Luminance variation range", GH_ParamAccess.item, 0.2);
            pManager.AddColourParameter("BaseColors", "C", "Base colours to vary", GH_ParamAccess.list);
            // BaseColors at index 4 is the only optional input. That lets the component solve with
            // nothing connected there, so the fallback below can apply.
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("PaletteSettings", "P", "Palette settings", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int seed = 42;
            double hueRange = 0.3;
            double satRange = 0.2;
            double lumRange = 0.2;
            // Starting from an empty list makes an unconnected BaseColors input leave Count at 0
            // rather than null.
            var baseColors = new List<Color>();

            DA.GetData(0, ref seed);
            // The range values are not clamped or checked for sign here; they reach
            // PaletteSettings as entered.
            DA.GetData(1, ref hueRange);
            DA.GetData(2, ref satRange);
            DA.GetData(3, ref lumRange);
            DA.GetDataList(4, baseColors);

            // With nothing connected, the settings carry [Teal, Coral]. With a single colour
            // connected, only that colour is kept, and the defaults are not appended.
            if (baseColors.Count == 0)
                baseColors = new List<Color> { Color.Teal, Color.Coral };

            var settings = new PaletteSettings
            {
                Seed = seed,
                HueRange = hueRange,
                SatRange = satRange,
                LumRange = lumRange,
                BaseColors = baseColors
            };

            DA.SetData(0, settings);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Keep this Guid fixed, because saved definitions find the component by it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-1005-4000-8000-000000000002");

        protected override Bitmap Icon => null;
    }
}
