/*
 * Pushes a value into a live interactive element through its host's renderer, so the displayed
 * control changes without the window being rebuilt. It resolves the element and the renderer
 * exactly as the query component does, with the same two warnings. It then unwraps Grasshopper goo
 * to a plain value and calls renderer.SetValue on the Eto UI thread. It has no outputs; that call
 * is its only effect.
 */
using System;
using Eto.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Bedrock.UIBuilder.Components.Values;

public class SetComponent : GH_Component
{
    public SetComponent() 
        : base("Set", "Set", "Pushes a value into an interactive element without rebuilding the window", "Grove", "Value")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddGenericParameter("Element", "E", "Target interactive element", GH_ParamAccess.item);
        pManager.AddGenericParameter("Host", "H", "Host component reference (Window or Panel)", GH_ParamAccess.item);
        pManager.AddGenericParameter("Value", "V", "Value to set", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        // No output
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        object elementInput = null;
        object hostInput = null;
        object value = null;

        // All three inputs must be present; a missing value, like a missing element or host, ends
        // the solve silently before anything is touched.
        if (!DA.GetData(0, ref elementInput)) return;
        if (!DA.GetData(1, ref hostInput)) return;
        if (!DA.GetData(2, ref value)) return;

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

        if (element == null || !element.IsInteractive)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Element is not interactive");
            return;
        }

        // Unwrap host
        Rendering.EtoRenderer renderer = null;
        // Plain objects pass through unchanged; only a GH_ObjectWrapper is opened to reach a
        // WindowComponent or PanelComponent.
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

        if (renderer == null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not find renderer on host");
            return;
        }

        // Unwrap the value if provided via Grasshopper external input
        var actualValue = value;
        // Any Grasshopper value (a wrapper, a number, a text, a colour...) is unwrapped to the
        // plain value the renderer takes.
        if (value is Grasshopper.Kernel.Types.IGH_Goo goo)
        {
            actualValue = goo.ScriptVariable();
        }

        // Marshal to UI thread and set the value directly without rebuilding the window
        Eto.Forms.Application.Instance.Invoke(() =>
        {
            // Application.Instance.Invoke runs this delegate on the UI thread and waits for it, so
            // the solve does not return until SetValue has run. The element and renderer it uses
            // are the ones captured in this solve.
            renderer.SetValue(element.Id, actualValue);
        });
    }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override Guid ComponentGuid => new Guid("A1B2C3D4-1007-4000-8000-000000000002");

    protected override System.Drawing.Bitmap Icon => null;
}
