/*
 * Merges up to eight optional sub-style objects into a newly constructed GroveTheme. Each input
 * index is read on its own and unwrapped to its expected settings type with Unwrap<T>. The result
 * is assigned to the matching theme property only when the read succeeds and the type matches;
 * otherwise the property keeps what the GroveTheme constructor set. Font and ChartFont share
 * FontSettings, and Curve and Axis share CurveSettings, so the input index, not the type, decides
 * which property receives the value.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Bedrock.UIBuilder.Styles;
using LayoutSettings = Bedrock.UIBuilder.Styles.LayoutSettings;

namespace Bedrock.UIBuilder.Components.Style
{
    public class ThemeComponent : GH_Component
    {
        public ThemeComponent() : base(
            "Theme",
            "Theme",
            "Merges sub-styles into a single typed theme",
            "Grove",
            "Style")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Font", "F", "Font settings", GH_ParamAccess.item);
            pManager.AddGenericParameter("ChartFont", "CF", "Chart font settings", GH_ParamAccess.item);
            pManager.AddGenericParameter("Curve", "C", "Curve/line settings", GH_ParamAccess.item);
            pManager.AddGenericParameter("Axis", "A", "Axis settings", GH_ParamAccess.item);
            pManager.AddGenericParameter("Palette", "P", "Palette settings", GH_ParamAccess.item);
            pManager.AddGenericParameter("Pie", "Pi", "Pie chart settings", GH_ParamAccess.item);
            pManager.AddGenericParameter("Input", "I", "Input control settings", GH_ParamAccess.item);
            pManager.AddGenericParameter("Layout", "L", "Layout settings", GH_ParamAccess.item);

            // The bound of 8 matches the eight inputs registered above. Adding or removing an
            // input means changing it, since an index past the last parameter fails and an
            // unmarked new input stays required.
            for (int i = 0; i < 8; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Theme", "T", "Grove theme", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Each solve starts from a fresh theme, so the result depends only on the inputs
            // connected now and nothing carries over from an earlier run.
            var theme = new GroveTheme();

            // A single obj variable is reused for all eight reads; it is cleared before each later
            // read.
            object obj = null;
            if (DA.GetData(0, ref obj))
            {
                // A connected value of the wrong type is skipped without a message, and theme.Font
                // keeps the value the constructor gave it.
                if (Unwrap<FontSettings>(obj) is FontSettings font)
                    theme.Font = font;
            }

            obj = null;
            if (DA.GetData(1, ref obj))
            {
                // ChartFont accepts the same FontSettings type as Font. The same object can feed
                // both inputs, and the two properties then refer to one instance.
                if (Unwrap<FontSettings>(obj) is FontSettings chartFont)
                    theme.ChartFont = chartFont;
            }

            obj = null;
            if (DA.GetData(2, ref obj))
            {
                if (Unwrap<CurveSettings>(obj) is CurveSettings curve)
                    theme.Curve = curve;
            }

            obj = null;
            if (DA.GetData(3, ref obj))
            {
                // Axis is read as CurveSettings, the same type as the Curve input, so a
                // curve-settings object can feed either slot.
                if (Unwrap<CurveSettings>(obj) is CurveSettings axis)
                    theme.Axis = axis;
            }

            obj = null;
            if (DA.GetData(4, ref obj))
            {
                // This accepts the PaletteSettings built by PaletteComponent, either bare or
                // wrapped.
                if (Unwrap<PaletteSettings>(obj) is PaletteSettings palette)
                    theme.Palette = palette;
            }

            obj = null;
            if (DA.GetData(5, ref obj))
            {
                // This accepts the PieSettings built by PieStyleComponent, either bare or wrapped.
                if (Unwrap<PieSettings>(obj) is PieSettings pie)
                    theme.Pie = pie;
            }

            obj = null;
            if (DA.GetData(6, ref obj))
            {
                if (Unwrap<InputSettings>(obj) is InputSettings input)
                    theme.Input = input;
            }

            obj = null;
            if (DA.GetData(7, ref obj))
            {
                // Layout uses the aliased Styles type, so a settings object of any other type
                // named LayoutSettings would fail the type test.
                if (Unwrap<LayoutSettings>(obj) is LayoutSettings layout)
                    theme.Layout = layout;
            }

            // The theme is output even when no input is connected, carrying only the constructor's
            // values.
            DA.SetData(0, theme);
        }

        /// <summary>
        /// Returns the object when it is a T, or the value inside a GH_ObjectWrapper when that is a
        /// T. Any other input, including null, gives null, which the callers' pattern tests then
        /// reject.
        /// </summary>
        private static T Unwrap<T>(object obj) where T : class
        {
            if (obj is T typed) return typed;
            if (obj is GH_ObjectWrapper wrapper && wrapper.Value is T w) return w;
            return null;
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Keep this Guid fixed, because saved definitions find the component by it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-1005-4000-8000-000000000007");

        protected override Bitmap Icon => null;
    }
}
