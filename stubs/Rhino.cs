// Stand-in for the host (RhinoCommon parts that Rhino3dm lacks): the application, the active document
// with its views, display conduits and a display pipeline that records what is drawn.
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino
{
    public static partial class RhinoApp
    {
        /// <summary>The UI thread's control; set by the host when its window exists.</summary>
        public static Control UiThreadControl { get; set; }
        /// <summary>Runs the delegate on the UI thread (queued when called from another thread).</summary>
        public static void InvokeOnUiThread(Delegate method, params object[] args)
        {
            var c = UiThreadControl;
            if (c == null || !c.IsHandleCreated || !c.InvokeRequired) { method.DynamicInvoke(args); return; }
            c.BeginInvoke(method, args);
        }
        public static void WriteLine(string message) => Console.WriteLine(message);
        private static readonly Dictionary<string, object> _plugInObjects = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public static void RegisterPlugInObject(string name, object obj) => _plugInObjects[name] = obj;
        public static object GetPlugInObject(string plugin) => _plugInObjects.TryGetValue(plugin, out var o) ? o : null;
    }

    public partial class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();
        public string Name { get; set; } = "Untitled";
        public string Path { get; set; }
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180;
        public ViewTable Views { get; } = new ViewTable();
    }

    public partial class ViewTable
    {
        public RhinoView ActiveView { get; } = new RhinoView();
        /// <summary>Redraws the views: each enabled conduit draws into a fresh recording pipeline.</summary>
        public void Redraw() => ActiveView.Redraw();
    }
}

namespace Rhino.Display
{
    public partial class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
        /// <summary>The pipeline of the last redraw: what the conduits drew.</summary>
        public DisplayPipeline LastPipeline { get; private set; }
        public void Redraw()
        {
            var pipeline = new DisplayPipeline(ActiveViewport);
            var conduits = DisplayConduit.Enabled_Conduits();
            var box = BoundingBox.Empty;
            foreach (var c in conduits) { var e = new CalculateBoundingBoxEventArgs(pipeline, ActiveViewport); c.CalculateBoundingBoxInternal(e); box.Union(e.BoundingBox); }
            foreach (var c in conduits) c.PreDrawObjectsInternal(new DrawEventArgs(pipeline, ActiveViewport));
            foreach (var c in conduits) c.PostDrawObjectsInternal(new DrawEventArgs(pipeline, ActiveViewport));
            foreach (var c in conduits) c.DrawForegroundInternal(new DrawEventArgs(pipeline, ActiveViewport));
            LastPipeline = pipeline;
        }
    }

    public partial class RhinoViewport
    {
        public string Name { get; set; } = "Perspective";
        public Size Size { get; set; } = new Size(800, 600);
        /// <summary>The view looks straight down on world XY at one unit a pixel, its bottom-left corner on the origin.</summary>
        public Point2d WorldToClient(Point3d worldPoint) => new Point2d(worldPoint.X, Size.Height - worldPoint.Y);
    }

    public partial class DrawEventArgs : EventArgs
    {
        public DrawEventArgs(DisplayPipeline display, RhinoViewport viewport) { Display = display; Viewport = viewport; }
        public DisplayPipeline Display { get; }
        public RhinoViewport Viewport { get; }
    }

    public partial class CalculateBoundingBoxEventArgs : DrawEventArgs
    {
        public CalculateBoundingBoxEventArgs(DisplayPipeline display, RhinoViewport viewport) : base(display, viewport) { }
        public BoundingBox BoundingBox { get; private set; } = BoundingBox.Empty;
        public void IncludeBoundingBox(BoundingBox box) { var b = BoundingBox; b.Union(box); BoundingBox = b; }
    }

    /// <summary>A conduit: while enabled, the view's redraw calls its draw methods.</summary>
    public abstract partial class DisplayConduit
    {
        private static readonly List<DisplayConduit> _enabled = new List<DisplayConduit>();
        internal static List<DisplayConduit> Enabled_Conduits() { lock (_enabled) return _enabled.ToList(); }
        public bool Enabled
        {
            get { lock (_enabled) return _enabled.Contains(this); }
            set { lock (_enabled) { _enabled.Remove(this); if (value) _enabled.Add(this); } }
        }
        protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e) { }
        protected virtual void PreDrawObjects(DrawEventArgs e) { }
        protected virtual void PostDrawObjects(DrawEventArgs e) { }
        protected virtual void DrawForeground(DrawEventArgs e) { }
        internal void CalculateBoundingBoxInternal(CalculateBoundingBoxEventArgs e) => CalculateBoundingBox(e);
        internal void PreDrawObjectsInternal(DrawEventArgs e) => PreDrawObjects(e);
        internal void PostDrawObjectsInternal(DrawEventArgs e) { PostDrawObjects(e); }
        internal void DrawForegroundInternal(DrawEventArgs e) => DrawForeground(e);
    }

    /// <summary>Records every draw call as a line of text ("Kind: details") so that what was drawn can be read back.</summary>
    public partial class DisplayPipeline
    {
        public DisplayPipeline(RhinoViewport viewport) { Viewport = viewport; }
        public RhinoViewport Viewport { get; }
        public List<string> Drawn { get; } = new List<string>();
        private void Record(string kind, string detail) => Drawn.Add(kind + ": " + detail);
        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height) => Record("Text2d", $"{text} at {screenCoordinate}");
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) => Record("MeshShaded", $"{mesh.Vertices.Count} vertices");
        public void DrawPoint(Point3d point, Color color) => Record("Point", point.ToString());
        public void DrawLine(Line line, Color color, int thickness) => Record("Line", line.ToString());
        public void DrawCurve(Curve curve, Color color, int thickness) => Record("Curve", curve.GetType().Name);
        public void DrawBrepShaded(Brep brep, DisplayMaterial material) => Record("BrepShaded", brep.GetType().Name);
    }

    public partial class DisplayMaterial
    {
        public DisplayMaterial(Color diffuse, double transparency) { }
    }

}

namespace Rhino.Geometry
{
    public static partial class CurveExtensions
    {
        /// <summary>The curve's length, summed over 256 straight pieces along its domain.</summary>
        public static double GetLength(this Curve curve)
        {
            double length = 0;
            var prev = curve.PointAtStart;
            for (int i = 1; i <= 256; i++)
            {
                var p = curve.PointAt(curve.Domain.ParameterAt(i / 256.0));
                length += prev.DistanceTo(p);
                prev = p;
            }
            return length;
        }
    }
}

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Nothing, Failure }
}
