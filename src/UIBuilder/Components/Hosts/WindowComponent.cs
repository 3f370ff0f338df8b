/*
 * Shows a Grove element tree in a floating Eto form. Each solve reads the elements and an optional
 * theme, renders each element through a new EtoRenderer into a vertical stack, and swaps that
 * stack in as the form's content. The form outlives solves, is recreated after the user closes it
 * and is closed when the component leaves the document. The component outputs itself so other
 * components can reach the renderer.
 */
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements;
using Bedrock.UIBuilder.Rendering;
using Bedrock.UIBuilder.Styles;
using Bedrock.UIBuilder.Utils;

namespace Bedrock.UIBuilder.Components.Hosts
{
    using Eto.Forms;

    /// <summary>
    /// Host component — renders the elements in its own floating Eto window, which each solve
    /// refills.
    /// </summary>
    public class WindowComponent : GH_Component
    {
        /// <summary>
        /// Replaced on every solve.
        /// </summary>
        private EtoRenderer _renderer;
        private Form _window;

        public WindowComponent() : base("Window", "Window",
            "Renders element tree in a floating window", "Grove", "Host")
        {
        }

        public EtoRenderer Renderer => _renderer;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Elements", "E", "Element tree (IElement or list)", GH_ParamAccess.list);
            pManager.AddGenericParameter("Theme", "T", "Grove theme (optional)", GH_ParamAccess.item);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Host", "H", "Host reference for Query/Set components", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var rawElements = new List<object>();
            object themeInput = null;
            DA.GetDataList(0, rawElements);
            DA.GetData(1, ref themeInput);

            // The theme may arrive wrapped in an object wrapper or bare; anything else, or
            // nothing, gives a fresh default theme.
            var theme = (themeInput as Grasshopper.Kernel.Types.GH_ObjectWrapper)?.Value as GroveTheme ?? themeInput as GroveTheme ?? GroveTheme.Default;
            // Elements are unwrapped the same way; items that are not IElement are dropped without
            // a warning.
            var elements = rawElements.Select(r => (r as Grasshopper.Kernel.Types.GH_ObjectWrapper)?.Value as IElement ?? r as IElement)
                .Where(e => e != null).ToList();

            _renderer = new EtoRenderer(theme);
            // Spacing and padding are truncated to whole pixels, so the defaults 6.0 and 8.0
            // become 6 and 8.
            var stack = new StackLayout
            {
                Orientation = Orientation.Vertical,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Spacing = (int)theme.Layout.Spacing,
                Padding = new Eto.Drawing.Padding((int)theme.Layout.Padding)
            };
            foreach (var el in elements)
                stack.Items.Add(new StackLayoutItem(_renderer.Render(el), expand: true));
            // An edit in the window expires the component, so the next solve rebuilds the content.
            _renderer.ValueChanged += (id, val) => ClusterSafeExpire.Expire(this);

            if (_window == null)
            {
                _window = new Form { ClientSize = new Eto.Drawing.Size(360, 480) };
                // Clearing the field makes the next solve open a new form instead of using a
                // closed one.
                _window.Closed += (s, e) => _window = null;
            }
            _window.Title = "Grove Window";
            _window.Content = stack;
            if (!_window.Visible) _window.Show();

            DA.SetData(0, this);
        }

        /// <summary>
        /// Closes the window once the component is deleted.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            base.RemovedFromDocument(document);
            _window?.Close();
        }

        /// <summary>
        /// Hidden keeps the component off the toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new("A1B2C3D4-1006-4000-8000-000000000001");
        protected override System.Drawing.Bitmap Icon => null;
    }
}
