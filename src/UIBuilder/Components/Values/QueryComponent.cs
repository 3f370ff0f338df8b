/*
 * Reads the current value of an interactive UI element from the renderer owned by a window or
 * panel host. SolveInstance first unwraps the element, accepting it either directly or inside a
 * GH_ObjectWrapper, and rejects anything that is not an interactive IElement. It then unwraps the
 * host the same way, takes the Renderer from a WindowComponent or PanelComponent, and looks up the
 * value in that renderer by the element's Id.
 */
using System;
using Eto.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Bedrock.UIBuilder.Components.Values;

public class QueryComponent : GH_Component
{
    public QueryComponent() 
        : base("Query", "Query", "Reads current value from an interactive element", "Grove", "Value")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddGenericParameter("Element", "E", "Interactive element to query", GH_ParamAccess.item);
        pManager.AddGenericParameter("Host", "H", "Host component reference (Window or Panel)", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Value", "V", "Current value of the element", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        object elementInput = null;
        object hostInput = null;

        // Both inputs are required; if either is missing, the solve ends with no output and no
        // warning.
        if (!DA.GetData(0, ref elementInput)) return;
        if (!DA.GetData(1, ref hostInput)) return;

        Elements.IElement element = null;
        
        // Unwrap element
        if (elementInput is Elements.IElement iel)
        {
            element = iel;
        }
        else if (elementInput is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper && wrapper.Value is Elements.IElement ielFromWrapper)
        {
            element = ielFromWrapper;
        }

        // This one check covers both an input that is not an element at all and an element that
        // reports itself as non-interactive.
        if (element == null || !element.IsInteractive)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Element is not interactive");
            return;
        }

        // Unwrap host
        Rendering.EtoRenderer renderer = null;
        object unwrappedHost = hostInput;
        if (hostInput is Grasshopper.Kernel.Types.GH_ObjectWrapper hostWrapper)
        {
            unwrappedHost = hostWrapper.Value;
        }

        if (unwrappedHost is Hosts.WindowComponent window)
        {
            renderer = window.Renderer;
        }
        else if (unwrappedHost is Hosts.PanelComponent panel)
        {
            renderer = panel.Renderer;
        }

        // A host of any other type, or a window or panel whose Renderer is still null, ends up
        // here.
        if (renderer == null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not find renderer on host");
            return;
        }

        var value = renderer.GetValue(element.Id);
        DA.SetData(0, value);
    }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override Guid ComponentGuid => new Guid("A1B2C3D4-1007-4000-8000-000000000001");

    protected override System.Drawing.Bitmap Icon => null;
}
