// Stand-in for the host (Grasshopper): the editor window, its menu strip and canvas, viewport,
// canvas mouse interactions, widgets and the painter's wire path. The canvas draws boxes and
// wires plainly: the host's renderer is not rebuilt.
using System.Drawing.Drawing2D;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.GUI.Widgets;
using Grasshopper.Kernel;

namespace Grasshopper.GUI
{
    public partial class GH_MenuStrip : MenuStrip { }

    public partial class GH_MenuShortcutEventArgs : EventArgs
    {
        public List<ToolStripMenuItem> Items { get; } = new List<ToolStripMenuItem>();
        public void AppendItem(ToolStripMenuItem item) => Items.Add(item);
    }

    /// <summary>The editor: a window holding the main menu strip and the canvas.</summary>
    public partial class GH_DocumentEditor : Form
    {
        public GH_DocumentEditor()
        {
            Text = "Grasshopper";
            Size = new Size(1200, 800);
            Canvas = new GH_Canvas { Dock = DockStyle.Fill };
            MainMenuStrip = new GH_MenuStrip { Dock = DockStyle.Top };
            MainMenuStrip.Items.Add(new ToolStripMenuItem("File"));
            Controls.Add(Canvas);
            Controls.Add(MainMenuStrip);
            Instances.DocumentEditor = this;
            Instances.OnCanvasCreated(Canvas);
            FormClosing += (s, e) => Instances.Settings.WritePersistentSettings();
        }
        public GH_Canvas Canvas { get; }
        public static event EventHandler<GH_MenuShortcutEventArgs> AggregateShortcutMenuItems;
    }

    public partial class GH_CursorServer { public void ResetCursor(GH_Canvas canvas) { if (canvas != null) canvas.Cursor = Cursors.Default; } }

    public static partial class GH_GraphicsUtil
    {
        public static float Distance(PointF a, PointF b) => (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        public static PointF BoxClosestPoint(PointF p, RectangleF box) => new PointF(Math.Max(box.Left, Math.Min(box.Right, p.X)), Math.Max(box.Top, Math.Min(box.Bottom, p.Y)));
    }

    public partial class GH_Border
    {
        /// <summary>The strips along each side of a box, each as wide as its padding.</summary>
        public static List<RectangleF> CreateBorders(RectangleF box, Padding padding) => new List<RectangleF>
        {
            new RectangleF(box.Left, box.Top, padding.Left, box.Height),
            new RectangleF(box.Right - padding.Right, box.Top, padding.Right, box.Height),
            new RectangleF(box.Left, box.Top, box.Width, padding.Top),
            new RectangleF(box.Left, box.Bottom - padding.Bottom, box.Width, padding.Bottom),
        }.Where(r => r.Width > 0 && r.Height > 0).ToList();
    }

    public enum GH_WireDirection { left, right }

    public static partial class GH_Painter
    {
        /// <summary>The path the canvas draws for a wire from a source grip to a target grip.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static GraphicsPath ConnectionPath(PointF source, PointF target, GH_WireDirection sourceDirection, GH_WireDirection targetDirection)
        {
            // Both direction arguments are ignored here: the curve always leaves the source
            // heading right and enters the target from the left, with handles half the horizontal
            // gap long (at least 10). Grasshopper's painter shapes the wire by the given
            // directions.
            var path = new GraphicsPath();
            float d = Math.Max(10, Math.Abs(target.X - source.X) * 0.5f);
            path.AddBezier(source, new PointF(source.X + d, source.Y), new PointF(target.X - d, target.Y), target);
            return path;
        }
    }
}

namespace Grasshopper.Kernel
{
    public static partial class GH_FontServer
    {
        public static Font Standard { get; } = new Font(FontFamily.GenericSansSerif, 8f);
        public static Font StandardItalic { get; } = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Italic);
        public static Size MeasureString(string text, Font font)
        {
            using (var bmp = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bmp))
                return Size.Ceiling(g.MeasureString(text, font));
        }
    }

}

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { First, Groups, Wires, Objects, Overlay, Last }

    public partial class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(Point controlLocation, PointF canvasLocation, MouseButtons button, int clicks, int delta)
        { ControlLocation = controlLocation; CanvasLocation = canvasLocation; Button = button; Clicks = clicks; Delta = delta; }
        public GH_CanvasMouseEvent(GH_Viewport viewport, MouseEventArgs e)
            : this(e.Location, viewport.UnprojectPoint(e.Location), e.Button, e.Clicks, e.Delta) { }
        public Point ControlLocation { get; }
        public PointF CanvasLocation { get; }
        public MouseButtons Button { get; }
        public int Clicks { get; }
        public int Delta { get; }
    }

    /// <summary>Maps canvas coordinates to control coordinates (translation and zoom).</summary>
    public partial class GH_Viewport
    {
        public const float ZoomDefault = 1.0f;
        private readonly GH_Canvas _canvas;
        public GH_Viewport(GH_Canvas canvas) { _canvas = canvas; }
        public float Zoom { get; set; } = ZoomDefault;
        public float Tx { get; set; }
        public float Ty { get; set; }
        public Rectangle ScreenPort => _canvas.ClientRectangle;
        public RectangleF VisibleRegion => new RectangleF(UnprojectPoint(PointF.Empty), new SizeF(ScreenPort.Width / Zoom, ScreenPort.Height / Zoom));
        public PointF ProjectPoint(PointF p) => new PointF((p.X + Tx) * Zoom, (p.Y + Ty) * Zoom);
        public PointF UnprojectPoint(PointF p) => new PointF(p.X / Zoom - Tx, p.Y / Zoom - Ty);
        public bool IsVisible(ref RectangleF box, float padding)
        {
            var r = VisibleRegion;
            r.Inflate(padding, padding);
            return r.IntersectsWith(box);
        }
        public Matrix XFormMatrix(GH_Viewport.GH_DisplayMatrix m) { var x = new Matrix(); x.Scale(Zoom, Zoom); x.Translate(Tx, Ty); return x; }
        public enum GH_DisplayMatrix { CanvasToControl }
    }

    /// <summary>A canvas view stored by name: a region to show.</summary>
    public partial class GH_NamedView
    {
        public GH_NamedView(Rectangle screen, RectangleF region) { Screen = screen; Region = region; }
        public Rectangle Screen { get; }
        public RectangleF Region { get; }
        /// <summary>Shows the region on the canvas (no animation in the stand-in).</summary>
        public void SetToViewport(GH_Canvas canvas, int ms)
        {
            var vp = canvas.Viewport;
            float zoom = Math.Min(Screen.Width / Math.Max(1, Region.Width), Screen.Height / Math.Max(1, Region.Height));
            vp.Zoom = Math.Max(0.1f, Math.Min(zoom, 5f));
            vp.Tx = -Region.X + (Screen.Width / vp.Zoom - Region.Width) / 2;
            vp.Ty = -Region.Y + (Screen.Height / vp.Zoom - Region.Height) / 2;
            canvas.Refresh();
        }
    }

    public delegate void CanvasPaintEventHandler(GH_Canvas sender);

    /// <summary>The canvas: shows a document, raises mouse and paint events, runs interactions and renders widgets.</summary>
    public partial class GH_Canvas : UserControl
    {
        private GH_Document _document;
        private System.Windows.Forms.Timer _autoPan;
        public GH_Canvas()
        {
            Viewport = new GH_Viewport(this);
            DoubleBuffered = true;
            BackColor = Color.FromArgb(212, 208, 200);
        }
        public static int ZoomFadeLow { get; set; } = 5;
        public GH_Viewport Viewport { get; }
        public GH_Document Document
        {
            get => _document;
            set
            {
                var old = _document;
                _document = value;
                if (old != value) { old?.ChangeContext(GH_DocumentContext.Unloaded); value?.ChangeContext(GH_DocumentContext.Loaded); }
                Refresh();
            }
        }
        public Graphics Graphics { get; private set; }
        public List<GH_Widget> Widgets { get; } = new List<GH_Widget>();
        public IGH_MouseInteraction ActiveInteraction { get; set; }
        public IGH_ResponsiveObject ActiveObject { get; set; }
        public event CanvasPaintEventHandler CanvasPostPaintObjects;
        public event CanvasPaintEventHandler CanvasPostPaintOverlay;

        /// <summary>
        /// This starts a timer with no Tick handler, so the view never moves; in Grasshopper,
        /// auto-pan scrolls the canvas while a drag nears the control's edge.
        /// </summary>
        public void StartAutoPan() { if (_autoPan == null) { _autoPan = new System.Windows.Forms.Timer { Interval = 50 }; _autoPan.Start(); } }
        public void StopAutoPan() { _autoPan?.Stop(); _autoPan?.Dispose(); _autoPan = null; }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            var me = new GH_CanvasMouseEvent(Viewport, e);
            if (ActiveInteraction == null && Document != null && e.Button == MouseButtons.Left)
            {
                var selected = Document.SelectedObjects();
                var att = Document.FindAttribute(me.CanvasLocation, true);
                if (att == null) Document.DeselectAll();
                else if (att.RespondToMouseDown(this, me) == GH_ObjectResponse.Capture) ActiveObject = att;
                else
                {
                    if (!att.Selected && (ModifierKeys & Keys.Shift) == 0) Document.DeselectAll();
                    att.Selected = true;
                    ActiveInteraction = new GH_DragInteraction(this, me);
                }
                if (!selected.SequenceEqual(Document.SelectedObjects())) Rhino.RhinoDoc.ActiveDoc?.Views.Redraw();
            }
            else if (ActiveInteraction != null && ActiveInteraction.RespondToMouseDown(this, me) == GH_ObjectResponse.Release) ActiveInteraction = null;
            base.OnMouseDown(e);
            Refresh();
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            var me = new GH_CanvasMouseEvent(Viewport, e);
            if (ActiveInteraction != null && ActiveInteraction.RespondToMouseMove(this, me) == GH_ObjectResponse.Release) ActiveInteraction = null;
            else if (ActiveObject != null && ActiveObject.RespondToMouseMove(this, me) == GH_ObjectResponse.Release) ActiveObject = null;
            base.OnMouseMove(e);
            if (e.Button != MouseButtons.None) Refresh();
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            var me = new GH_CanvasMouseEvent(Viewport, e);
            if (ActiveInteraction != null) { var i = ActiveInteraction; ActiveInteraction = null; if (i.RespondToMouseUp(this, me) != GH_ObjectResponse.Release) i.Destroy(); }
            else if (ActiveObject != null) { ActiveObject.RespondToMouseUp(this, me); ActiveObject = null; }
            base.OnMouseUp(e);
            Refresh();
        }
        protected override void OnKeyDown(KeyEventArgs e) { ActiveInteraction?.RespondToKeyDown(this, e); base.OnKeyDown(e); }
        protected override void OnKeyUp(KeyEventArgs e) { ActiveInteraction?.RespondToKeyUp(this, e); base.OnKeyUp(e); }

        /// <summary>Builds an object's context menu the way the host does and shows it.</summary>
        public ToolStripDropDown BuildContextMenu(IGH_DocumentObject obj)
        {
            var menu = new ContextMenuStrip();
            menu.Closed += (s, e) => Focus();
            obj.AppendMenuItems(menu);
            return menu;
        }
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Right || Document == null) return;
            var att = Document.FindAttribute(new GH_CanvasMouseEvent(Viewport, e).CanvasLocation, false);
            if (att != null) ((ContextMenuStrip)BuildContextMenu(att.DocObject)).Show(this, e.Location);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Render(e.Graphics);
        }
        /// <summary>Paints the document: groups, wires, plain object boxes, then the paint events and widgets.</summary>
        public void Render(Graphics g)
        {
            Graphics = g;
            try
            {
                g.Transform = Viewport.XFormMatrix(GH_Viewport.GH_DisplayMatrix.CanvasToControl);
                if (Document != null)
                {
                    foreach (var grp in Document.Objects.OfType<Kernel.Special.GH_Group>())
                        using (var b = new SolidBrush(grp.Colour)) g.FillRectangle(b, grp.Attributes.Bounds);
                    foreach (var o in Document.Objects)
                        foreach (var p in GH_Document.ParamsOf(o))
                            foreach (var s in p.Sources)
                            {
                                if (p.WireDisplay == GH_ParamWireDisplay.hidden) continue;
                                using (var path = GH_Painter.ConnectionPath(s.Attributes.OutputGrip, p.Attributes.InputGrip, GH_WireDirection.right, GH_WireDirection.left))
                                using (var pen = new Pen(p.WireDisplay == GH_ParamWireDisplay.faint ? Color.FromArgb(60, Color.Black) : Color.Black, 2f))
                                    g.DrawPath(pen, path);
                            }
                    // Each object is drawn only as a filled box with its nickname, and no
                    // attribute's RenderToCanvas is called, unlike Grasshopper, which paints every
                    // object through its attributes on each canvas channel.
                    foreach (var o in Document.Objects.Where(o => !(o is Kernel.Special.GH_Group)))
                    {
                        var r = o.Attributes.Bounds;
                        g.FillRectangle(o.Attributes.Selected ? Brushes.LightGreen : Brushes.Gainsboro, r);
                        g.DrawRectangle(Pens.Black, r.X, r.Y, r.Width, r.Height);
                        g.DrawString(o.NickName, GH_FontServer.Standard, Brushes.Black, r.X + 2, r.Y + 2);
                    }
                }
                CanvasPostPaintObjects?.Invoke(this);
                foreach (var w in Widgets.Where(w => w.Visible)) w.Render(this);
                CanvasPostPaintOverlay?.Invoke(this);
            }
            finally { g.ResetTransform(); Graphics = null; }
        }
    }

}

namespace Grasshopper.GUI.Canvas.Interaction
{
    public interface IGH_MouseInteraction : IGH_ResponsiveObject
    {
        GH_Canvas Canvas { get; }
        void Destroy();
    }

    public abstract partial class GH_AbstractInteraction : IGH_MouseInteraction
    {
        protected GH_AbstractInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent) : this(canvas, mouseEvent, true) { }
        protected GH_AbstractInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent, bool deactivateOnFocusLoss)
        {
            Canvas = canvas;
            CanvasPointDown = mouseEvent.CanvasLocation;
        }
        public GH_Canvas Canvas { get; }
        public PointF CanvasPointDown { get; }
        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Release;
        public virtual GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e) => GH_ObjectResponse.Ignore;
        public virtual void Destroy() { if (Canvas.ActiveInteraction == this) Canvas.ActiveInteraction = null; }
    }

    /// <summary>Drags the selected objects by the mouse's movement since the last event.</summary>
    public partial class GH_DragInteraction : GH_AbstractInteraction
    {
        private PointF _last;
        public GH_DragInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e) : base(canvas, e) { _last = e.CanvasLocation; }
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            float dx = e.CanvasLocation.X - _last.X, dy = e.CanvasLocation.Y - _last.Y;
            _last = e.CanvasLocation;
            foreach (var o in sender.Document.SelectedObjects())
            {
                o.Attributes.Pivot = new PointF(o.Attributes.Pivot.X + dx, o.Attributes.Pivot.Y + dy);
                o.Attributes.ExpireLayout();
            }
            return GH_ObjectResponse.Handled;
        }
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            RespondToMouseMove(sender, e);
            return GH_ObjectResponse.Release;
        }
    }
}

namespace Grasshopper.GUI.Widgets
{
    public abstract partial class GH_Widget
    {
        public GH_Canvas Owner { get; set; }
        public abstract bool Visible { get; set; }
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract Bitmap Icon_24x24 { get; }
        public abstract bool Contains(Point pt_control, PointF pt_canvas);
        public abstract void Render(GH_Canvas canvas);
    }
}
