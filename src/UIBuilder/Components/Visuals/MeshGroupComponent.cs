/*
 * Collects a list of meshes and outputs them in a MeshGroupElement.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Bedrock.UIBuilder.Elements.Visuals;

namespace Bedrock.UIBuilder.Components.Visuals;

/// <summary>
/// Multiple meshes display element.
/// </summary>
public class MeshGroupComponent : GH_Component
{
    public MeshGroupComponent()
        : base("MeshGroup", "Meshes", "Multiple meshes coloured by palette element", "Grove", "Display") { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddMeshParameter("Meshes", "M", "List of meshes", GH_ParamAccess.list);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Element", "E", "MeshGroup element", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        var meshes = new List<Mesh>();

        // The list is forwarded unfiltered and in input order, so each mesh keeps its wired index.
        DA.GetDataList(0, meshes);

        var element = new MeshGroupElement { Meshes = meshes };

        DA.SetData(0, element);
    }

    /// <summary>
    /// Hidden exposure keeps the component off the toolbar; the fixed GUID must stay stable for
    /// saved definitions.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;
    public override Guid ComponentGuid => new Guid("A1B2C3D4-1002-4000-8000-000000000007");
    protected override System.Drawing.Bitmap? Icon => null;
}
