/*
 * Wraps one mesh and an optional list of vertex colours in a MeshElement on the single output.
 */
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Bedrock.UIBuilder.Elements.Visuals;

namespace Bedrock.UIBuilder.Components.Visuals;

/// <summary>
/// Single mesh display element.
/// </summary>
public class MeshDisplayComponent : GH_Component
{
    public MeshDisplayComponent()
        : base("Mesh", "Mesh", "Single pre-coloured mesh display element", "Grove", "Display") { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddMeshParameter("Mesh", "M", "Mesh geometry", GH_ParamAccess.item);
        pManager.AddColourParameter("VertexColors", "C", "Vertex colors", GH_ParamAccess.list);
        pManager[1].Optional = true;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Element", "E", "Mesh element", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        Mesh? mesh = null;
        var colors = new List<Color>();

        // The mesh is the only required input, and without it the method returns before SetData.
        // The null-forgiving operator below relies on this early return.
        if (!DA.GetData(0, ref mesh))
            return;

        // Colours are passed as given and not compared with the mesh's vertex count. An unwired
        // input leaves an empty list.
        DA.GetDataList(1, colors);

        var element = new MeshElement
        {
            Mesh = mesh!,
            VertexColors = colors,
        };

        DA.SetData(0, element);
    }

    /// <summary>
    /// Hidden exposure keeps the component off the toolbar; the fixed GUID must stay stable for
    /// saved definitions.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;
    public override Guid ComponentGuid => new Guid("A1B2C3D4-1002-4000-8000-000000000006");
    protected override System.Drawing.Bitmap? Icon => null;
}
