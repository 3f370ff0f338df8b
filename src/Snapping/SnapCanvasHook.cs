using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;

namespace Bedrock.Snapping;

/// <summary>
/// While snapping is on, wraps the canvas's drag of an object, or the border resize of a panel or
/// slider, in a SnapWrapper.
/// </summary>
internal static class SnapCanvasHook
{
    public static void Attach(GH_Canvas canvas)
    {
        canvas.MouseDown += (sender, e) => OnMouseDown(canvas, e);
    }

    private static void OnMouseDown(GH_Canvas canvas, MouseEventArgs e)
    {
        if (!SnapConfig.IsActive || e.Button != MouseButtons.Left || canvas.Document == null)
            return;

        var mouseEvent = new GH_CanvasMouseEvent(canvas.Viewport, e);
        if (canvas.ActiveInteraction is GH_DragInteraction drag)
        {
            canvas.ActiveInteraction = new SnapWrapper(canvas, mouseEvent, drag);
            return;
        }

        var attributes = canvas.Document.FindAttribute(mouseEvent.CanvasLocation, true);
        if (attributes != null && canvas.ActiveObject == attributes &&
            SnapWrapper.IsResizablePanel(attributes) && SnapWrapper.IsMouseDownOnBorders(attributes, mouseEvent))
        {
            canvas.ActiveObject = null;
            canvas.ActiveInteraction = new SnapWrapper(canvas, mouseEvent, attributes, true);
        }
    }
}
