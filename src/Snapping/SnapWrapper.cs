/*
 * Wraps a canvas mouse interaction so that dragging or resizing an object snaps to other objects'
 * edges and centres and to wire grips. The constructor finds the top-level object under the press
 * point, builds its anchors and the guides of other objects, and hooks the overlay paint. Each
 * mouse move or release becomes a snapped event that is passed to the wrapped target, and the
 * matched guides are drawn over the canvas. Alt toggles copy mode during drags, which measures
 * moves from the press point. Destroy ends the wrapped interaction and unhooks everything.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using System.Drawing;
using System.Reflection;
using Grasshopper.Kernel.Parameters;

namespace Bedrock.Snapping;

public class SnapWrapper : GH_AbstractInteraction
{
    private bool _autoPanStarted;
    /// <summary>
    /// Toggled by Alt during a drag; in copy mode the delta is measured from the press point.
    /// </summary>
    private bool _dragCopy;
    /// <summary>
    /// Set once the anchors are rebuilt for copy mode, so that rebuild runs only on the first
    /// copy-mode move.
    /// </summary>
    private bool _dragCopyReset;

    private SnapList _edgesSnapList;
    private SnapList _centerSnapList;
    private WireSnapList _wireSnapList;
        
    /// <summary>
    /// Guides matched on the latest move, which the overlay handler draws. These stay null when
    /// there is no target object.
    /// </summary>
    private List<SnapGuide> _activeHorizontalGuides;
    private List<SnapGuide> _activeVerticalGuides;
        
    /// <summary>
    /// Snapped point of the previous move outside copy mode. Each delta is taken from it, so snaps
    /// build on one another.
    /// </summary>
    private PointF? _lastCanvasPoint;
    private IGH_DocumentObject _targetObject;

    private IGH_ResponsiveObject _targetAttributes;
        
    public bool Resizing { get; set; }

    public SnapWrapper(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent, IGH_ResponsiveObject target, bool resizing = false)
        : base(canvas, mouseEvent, true)
    {
        _targetAttributes = target;
        // Set before InitInteraction, which builds wire guides only when not resizing.
        Resizing = resizing;
        // The target is the top-level owner of whatever lies under the press point. Without one,
        // InitInteraction builds nothing and events pass through unsnapped.
        _targetObject = canvas.Document?.FindAttribute(CanvasPointDown, true)?.GetTopLevel?.DocObject;
        
        // Unsubscribed again in Destroy.
        canvas.CanvasPostPaintOverlay += Canvas_CanvasPostPaintOverlay;
        
        InitInteraction();
    }
        
    private void InitInteraction()
    {
        if (_targetObject is null)
            return;

        _edgesSnapList = new SnapList();
        _centerSnapList = new SnapList();
        _wireSnapList = new WireSnapList();

        CreateAnchors();
        CreateGuides();

        if (!Resizing)
            CreateWireGuides();

        _activeHorizontalGuides = [];
        _activeVerticalGuides = [];
    }
        
    private void CreateGuides()
    {
        // Guides come only from objects that do not move with the target: selected objects and the
        // target itself are skipped.
        foreach (var docObject in Canvas.Document.Objects)
        {
            if (docObject.Attributes.Selected || docObject.InstanceGuid == _targetObject.InstanceGuid)
                continue;
                
            var group = docObject as GH_Group;
                
            bool isGroup = group is not null;
            bool targetIsGroup = _targetObject is GH_Group;
                
            // Groups snap only to groups that do not contain the target, and other objects snap
            // only to non-groups. Mixed pairs add no guides.
            if ((isGroup && targetIsGroup && !group.ObjectsRecursive().Contains(_targetObject)) || (!isGroup && !targetIsGroup))
            {
                if (SnapConfig.SnapToEdges)
                    _edgesSnapList.AddGuidesFromBounds(docObject.Attributes.Bounds, SnapConfig.EdgeThreshold, SnapConfig.EdgePen);

                // Groups never give centre guides.
                if (group is null && SnapConfig.SnapToCenters)
                    _centerSnapList.AddPivotGuides(docObject.Attributes.Pivot, docObject.Attributes.Bounds, SnapConfig.CenterThreshold, SnapConfig.CenterPen);
            }
        }
    }
        
    private void CreateAnchors(bool refresh = false)
    {
        // A refresh replaces the anchors because the target has moved since they were built.
        if (refresh)
        {
            _edgesSnapList.HorizontalAnchors.Clear();
            _edgesSnapList.VerticalAnchors.Clear();
            _centerSnapList.HorizontalAnchors.Clear();
            _centerSnapList.VerticalAnchors.Clear();
        }

        _edgesSnapList.AddAnchorsFromBounds(_targetObject.Attributes.Bounds, SnapConfig.EdgeThreshold, SnapConfig.EdgePen);

        var pivot = _targetObject.Attributes.Pivot;

        // A pivot at the bounds' top-left corner is replaced by the centre. For example, bounds at
        // (10, 20) sized 100 by 40 give (60, 40).
        if (pivot == _targetObject.Attributes.Bounds.Location)
            pivot = new PointF(_targetObject.Attributes.Bounds.Left + _targetObject.Attributes.Bounds.Width / 2, _targetObject.Attributes.Bounds.Top + _targetObject.Attributes.Bounds.Height / 2);

        // Groups get no centre anchor.
        if (_targetObject is not GH_Group)
            _centerSnapList.AddPivotAnchors(pivot, SnapConfig.CenterThreshold, SnapConfig.CenterPen);
    }
        
    private void CreateWireGuides(bool refresh = false, bool copyMode = false)
    {
        if (refresh)
            _wireSnapList.Guides.Clear();

        CreateObjectWireGuides(_targetObject, copyMode);
    }
        
    private void CreateObjectWireGuides(IGH_DocumentObject wireObject, bool copyMode = false)
    {
        // A component contributes each of its parameters; a lone parameter contributes itself.
        if (wireObject is IGH_Component comp)
        {
            foreach (var param in comp.Params)
                CreateParamWireGuides(param, copyMode);
        }
        else if (wireObject is IGH_Param param)
            CreateParamWireGuides(param, copyMode);
    }

    private void CreateParamWireGuides(IGH_Param param, bool copyMode = false)
    {
        // On the input side, the anchor is this parameter's input grip and the guides are the
        // output grips of its unselected sources, since selected sources move with it. Hidden
        // wires add nothing.
        if (param.Attributes.HasInputGrip && param.SourceCount > 0 && param.WireDisplay != GH_ParamWireDisplay.hidden)
        {
            var inputGuides = param.Sources
                .Cast<IGH_Param>()
                .Where(s => s.Attributes.HasOutputGrip && !s.Attributes.Selected)
                .Select(s => s.Attributes.OutputGrip);

            _wireSnapList.AddWireSnap(param.Attributes.InputGrip, inputGuides, SnapConfig.WireThreshold, SnapConfig.WirePen, true);
        }

        // The output side is skipped in copy mode. Here the anchor is the output grip and the
        // guides are the input grips of unselected recipients whose wires are not hidden.
        if (!copyMode && param.Attributes.HasOutputGrip && param.Recipients.Count > 0)
        {
            var outputGuides = param.Recipients
                .Cast<IGH_Param>()
                .Where(r => r.Attributes.HasInputGrip && !r.Attributes.Selected && r.WireDisplay != GH_ParamWireDisplay.hidden)
                .Select(r => r.Attributes.InputGrip);

            _wireSnapList.AddWireSnap(param.Attributes.OutputGrip, outputGuides, SnapConfig.WireThreshold, SnapConfig.WirePen, false);
        }
    }



    private void Canvas_CanvasPostPaintOverlay(GH_Canvas sender)
    {
        // Both lists are null when there is no target object, so nothing is drawn.
        if (_activeHorizontalGuides is null || _activeVerticalGuides is null)
            return;

        var graphics = sender.Graphics;

        if (graphics is null)
            return;

        foreach (var guide in _activeHorizontalGuides)
            guide.DrawGuide(graphics, null);

        foreach (var guide in _activeVerticalGuides)
            guide.DrawGuide(graphics, null);
    }
        
    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        return _targetAttributes.RespondToMouseDown(sender, e);
    }
        
    public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
    {
        // Alt switches copy mode only while the target is a drag interaction; the key is still
        // forwarded either way.
        if (e.Alt && _targetAttributes is GH_DragInteraction)
            _dragCopy = !_dragCopy;

        return _targetAttributes.RespondToKeyDown(sender, e);
    }
        
    public override GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e)
    {
        return _targetAttributes.RespondToKeyUp(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        // Releases the interaction once the left button is no longer held.
        if (!e.Button.HasFlag(MouseButtons.Left))
            return GH_ObjectResponse.Release;

        return _targetAttributes.RespondToMouseMove(Canvas, SnapMouseEvent(sender, e));
    }
        
    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        // The release position is snapped in the same way as a move.
        var response = _targetAttributes.RespondToMouseUp(sender, SnapMouseEvent(sender, e));

        if (response == GH_ObjectResponse.Release)
        {
            Destroy();
            return response;
        }
            
        // A drag that continues keeps the wrapper alive, and other cases tear the wrapper down,
        // its overlay and auto-pan with it.
        if(!Resizing && _targetAttributes is IGH_MouseInteraction)
            return response;
            
        Destroy();

        return response;
    }
        
    /// <summary>
    /// Replaces the event with one at the snapped position. Active guides are cleared first, so the
    /// overlay shows only this move's matches. Without a target object there is nothing to snap,
    /// and the event is passed on as it is.
    /// </summary>
    private GH_CanvasMouseEvent SnapMouseEvent(GH_Canvas canvas, GH_CanvasMouseEvent e)
    {
        if (_targetObject is null)
            return e;

        _activeHorizontalGuides.Clear();
        _activeVerticalGuides.Clear();
            
        // Auto-pan starts on the first snapped event and is stopped in Destroy.
        if (!_autoPanStarted)
        {
            canvas.StartAutoPan();
            _autoPanStarted = true;
        }
        PointF delta;
            
        if (!_dragCopy)
        {
            // Outside copy mode the target has followed the previous snapped move, so anchors and
            // wire guides are rebuilt from its current position.
            CreateAnchors(true);

            if (!Resizing)
                CreateWireGuides(true);

            // The first move measures from the press point.
            _lastCanvasPoint ??= CanvasPointDown;
                
            delta = new PointF(e.CanvasLocation.X - _lastCanvasPoint.Value.X, e.CanvasLocation.Y - _lastCanvasPoint.Value.Y);
        }
        else
        {
            // In copy mode the original stays in place. Its anchors are rebuilt only on the first
            // copy-mode move, with wire guides from inputs only, and every delta is measured from
            // the press point.
            if (!_dragCopyReset)
            {
                CreateAnchors(true);

                if(!Resizing)
                    CreateWireGuides(true, true);

                _dragCopyReset = true;
            }
            
            _lastCanvasPoint = CanvasPointDown;
            delta = new PointF(e.CanvasLocation.X - _lastCanvasPoint.Value.X, e.CanvasLocation.Y - _lastCanvasPoint.Value.Y);
        }

        // An axis with no match keeps the raw delta.
        var copySnapX = delta.X;
        var copySnapY = delta.Y;
            
        var comparer = new DuplicateKeyComparer<float>();

        SortedList<float, KeyValuePair<SnapGuide, SnapGuide>> hResults = new(comparer);
        SortedList<float, KeyValuePair<SnapGuide, SnapGuide>> vResults = new(comparer);

        float zoom = canvas.Viewport.Zoom;
        RectangleF visibleCanvas = canvas.Viewport.VisibleRegion;

        if (SnapConfig.SnapToEdges)
        {
            _edgesSnapList.FindHorizontalGuides(e.CanvasLocation, visibleCanvas, zoom, SnapConfig.SnapRadius, delta, ref hResults, _dragCopy);
            _edgesSnapList.FindVerticalGuides(e.CanvasLocation, visibleCanvas, zoom, SnapConfig.SnapRadius, delta, ref vResults, _dragCopy);
        }

        if (SnapConfig.SnapToCenters)
        {
            _centerSnapList.FindHorizontalGuides(e.CanvasLocation, visibleCanvas, zoom, SnapConfig.SnapRadius, delta, ref hResults, _dragCopy);
            _centerSnapList.FindVerticalGuides(e.CanvasLocation, visibleCanvas, zoom, SnapConfig.SnapRadius, delta, ref vResults, _dragCopy);
        }

        // Wire guides are horizontal, so their matches join the horizontal results.
        if (SnapConfig.SnapToWires)
            _wireSnapList.FindGuides(zoom, delta, ref hResults);
            
        if (hResults.Count > 0)
        {
            // The first entry has the smallest normalized distance. The move is set so its anchor
            // lands on its guide: an anchor at Y 100 and a guide at Y 104 give 4. A copy-mode self
            // pair gives 0, which keeps the copy on the original's row.
            var firstResult = hResults.Values[0];
            copySnapY = firstResult.Value.Y - firstResult.Key.Y;
            
            var distance = SnapList.AnchorGuideDistance(firstResult.Key, firstResult.Value);
            
            // Every match with exactly the same signed offset is shown, since all of those line up
            // after the move.
            for (var i = 0; i < hResults.Count; i++)
            {
                var result = hResults.Values[i];
                
                if (SnapList.AnchorGuideDistance(result.Key, result.Value) == distance)
                    _activeHorizontalGuides.Add(result.Value);
            }
        }
        
        if (vResults.Count > 0)
        {
            var firstResult = vResults.Values[0];
            copySnapX = firstResult.Value.X - firstResult.Key.X;
            
            var distance = SnapList.AnchorGuideDistance(firstResult.Key, firstResult.Value);
            
            for (var i = 0; i < vResults.Count; i++)
            {
                var result = vResults.Values[i];
                
                if (SnapList.AnchorGuideDistance(result.Key, result.Value) == distance)
                    _activeVerticalGuides.Add(result.Value);
            }
        }
            
        // Both branches above set _lastCanvasPoint, so Value is present here.
        var snappedPoint = new PointF(_lastCanvasPoint.Value.X + copySnapX, _lastCanvasPoint.Value.Y + copySnapY);
            
        // In copy mode the base stays at the press point.
        if(!_dragCopy)
            _lastCanvasPoint = snappedPoint;

        var screenPoint = Canvas.Viewport.ProjectPoint(snappedPoint);
        // The screen point is truncated to whole pixels, while the canvas location keeps the exact
        // snapped value.
        return new GH_CanvasMouseEvent(new Point((int) screenPoint.X, (int) screenPoint.Y), snappedPoint, e.Button, e.Clicks, e.Delta);
    }
        
        
    public override void Destroy()
    {
        // A wrapped mouse interaction is destroyed directly; for any other target, the canvas's
        // active object is cleared instead.
        switch (_targetAttributes)
        {
            case IGH_MouseInteraction mouseInteraction:
                mouseInteraction.Destroy();
                break;
            default:
            {
                if (Canvas is not null)
                    Canvas.ActiveObject = null;

                break;
            }
        }

        _targetAttributes = null;
        
        Instances.CursorServer.ResetCursor(Canvas);

        _activeHorizontalGuides?.Clear();
        _activeVerticalGuides?.Clear();
        
        // Unhooks the overlay, stops auto-pan and repaints so the last guides disappear.
        if (Canvas is not null)
        {
            Canvas.CanvasPostPaintOverlay -= Canvas_CanvasPostPaintOverlay;
            Canvas.StopAutoPan();
            Canvas.Refresh();
        }

        base.Destroy();
    }


    /// <summary>
    /// Returns true for any attributes type derived from GH_ResizableAttributes with any type
    /// argument, not only panels, because it compares the open generic definition.
    /// </summary>
    public static bool IsResizablePanel(IGH_Attributes attributes)
    {
        return IsSubclassOfRawGeneric(typeof(GH_ResizableAttributes<GH_Panel>).GetGenericTypeDefinition(), attributes.GetType());
    }
        
    /// <summary>
    /// Reads the non-public SizingBorders from the attributes' base type by reflection. If that
    /// fails or yields nothing, sliders get a 6-unit right border and everything else gets 6 units
    /// on every side. Returns true when the press point lies in any border built around the bounds.
    /// </summary>
    public static bool IsMouseDownOnBorders(IGH_Attributes resizableAttributes, GH_CanvasMouseEvent me)
    {
        Padding? sizingBorders = null;
        try
        {
            sizingBorders = resizableAttributes.GetType().BaseType?
                .GetProperty("SizingBorders", BindingFlags.NonPublic | BindingFlags.Instance)?
                .GetValue(resizableAttributes) as Padding?;
        }
        catch (Exception ex) when (ex is System.Reflection.TargetInvocationException or MemberAccessException or InvalidOperationException)
        {
            BedrockLog.Warn($"Could not read SizingBorders — {ex.Message}");
        }
        sizingBorders ??= resizableAttributes is GH_NumberSliderAttributes
            ? new Padding(0, 0, 6, 0)
            : new Padding(6);
        
        var borders = GH_Border.CreateBorders(resizableAttributes.Bounds, sizingBorders.Value);
        
        foreach (var border in borders)
        {
            if (border.Contains(me.CanvasLocation))
                return true;
        }
        
        return false;
    }

    /// <summary>
    /// Walks from toCheck up through its base types, stopping before object. Each type's open
    /// generic definition, or the type itself when it is not generic, is compared with generic.
    /// </summary>
    private static bool IsSubclassOfRawGeneric(Type generic, Type toCheck)
    {
        while (toCheck != null && toCheck != typeof(object))
        {
            Type current = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;

            if (generic == current)
            {
                return true;
            }

            toCheck = toCheck.BaseType;
        }

        return false;
    }
}
