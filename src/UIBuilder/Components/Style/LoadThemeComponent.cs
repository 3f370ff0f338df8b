/*
 * Reads a theme from an XML file path through ThemeSerializer.Load and outputs the resulting
 * object. Any exception from the load becomes an error message on the component instead of
 * escaping the solve.
 */
using System;
using Bedrock.UIBuilder.Styles;
using Grasshopper.Kernel;

namespace Bedrock.UIBuilder.Components.Style;

public class LoadThemeComponent : GH_Component
{
    public LoadThemeComponent()
        : base("LoadTheme", "Load Theme", "Deserialises theme from XML file", "Grove", "Style")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddTextParameter("FilePath", "F", "Path to theme XML file", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Theme", "T", "Loaded theme", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        string filePath = "";
        // With no path supplied, the method returns before loading, leaving the output empty and
        // adding no message.
        if (!DA.GetData(0, ref filePath)) return;

        try
        {
            var theme = ThemeSerializer.Load(filePath);
            DA.SetData(0, theme);
        }
        catch (Exception ex)
        {
            // On failure the output stays unset for this solve.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
        }
    }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override Guid ComponentGuid => new Guid("A1B2C3D4-1005-4000-8000-000000000009");

    protected override System.Drawing.Bitmap Icon => null;
}
