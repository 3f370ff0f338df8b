/*
 * Reads one file path and outputs an ImageElement that holds it.
 */
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements.Visuals;

namespace Bedrock.UIBuilder.Components.Visuals;

/// <summary>
/// Static image display element.
/// </summary>
public class ImageComponent : GH_Component
{
    public ImageComponent()
        : base("Image", "Image", "Static image display element", "Grove", "Display") { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddTextParameter("FilePath", "F", "Path to image file", GH_ParamAccess.item, string.Empty);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Element", "E", "Image element", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        var filePath = string.Empty;

        // The path is stored as given. Nothing here checks that the file exists or is an image.
        DA.GetData(0, ref filePath);

        var element = new ImageElement { FilePath = filePath };

        DA.SetData(0, element);
    }

    /// <summary>
    /// Hidden exposure keeps the component off the toolbar; the fixed GUID must stay stable for
    /// saved definitions.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;
    public override Guid ComponentGuid => new Guid("A1B2C3D4-1002-4000-8000-000000000008");
    protected override System.Drawing.Bitmap? Icon => null;
}
