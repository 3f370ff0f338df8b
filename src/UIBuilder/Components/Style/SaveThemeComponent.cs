/*
 * Writes a GroveTheme to the given path with ThemeSerializer.Save and outputs the path once the
 * write completes. A missing input ends the solve early. An input that is not a theme raises an
 * error message. An exception thrown during the save is reported as a runtime error instead of
 * propagating to Grasshopper.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Bedrock.UIBuilder.Styles;

namespace Bedrock.UIBuilder.Components.Style
{
    public class SaveThemeComponent : GH_Component
    {
        public SaveThemeComponent() : base(
            "SaveTheme",
            "Save Theme",
            "Serialises theme to XML file",
            "Grove",
            "Style")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Theme", "T", "Grove theme to save", GH_ParamAccess.item);
            pManager.AddTextParameter("FilePath", "F", "File path for XML output", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "F", "Written file path", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object themeObj = null;
            string filePath = "";

            // Both reads return early without a message of their own, so the output stays unset
            // when either input is missing.
            if (!DA.GetData(0, ref themeObj)) return;
            if (!DA.GetData(1, ref filePath)) return;

            GroveTheme theme = null;
            // The theme may arrive bare or inside a GH_ObjectWrapper, which matches how
            // ThemeComponent outputs it.
            if (themeObj is GroveTheme gt)
                theme = gt;
            else if (themeObj is GH_ObjectWrapper wrapper && wrapper.Value is GroveTheme w)
                theme = w;

            // A connected value of any other type ends here with an error, before any file access
            // is attempted.
            if (theme == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid theme input");
                return;
            }

            try
            {
                // The path is set on the output only after Save returns, so an empty output means
                // either a missing input or a failed write.
                ThemeSerializer.Save(theme, filePath);
                DA.SetData(0, filePath);
            }
            catch (Exception ex)
            {
                // Only the exception's message is shown, and the FilePath output stays unset.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Keep this Guid fixed, because saved definitions find the component by it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-1005-4000-8000-000000000008");

        protected override Bitmap Icon => null;
    }
}
