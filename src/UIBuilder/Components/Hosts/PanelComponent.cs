/*
 * Turns an element list and an optional theme into Eto controls, builds a fresh EtoRenderer on
 * every solve, and publishes the result as the static content of GrovePanelHost. One element is
 * shown as its own control; any other count is wrapped in a vertical StackLayout. The panel type
 * is registered once per process and opened on every solve. The renderer's ValueChanged event
 * expires this component, so an edit made in the panel leads to a new solve. The component outputs
 * itself so that later components can reach Renderer.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Bedrock.UIBuilder.Elements;
using Bedrock.UIBuilder.Rendering;
using Bedrock.UIBuilder.Styles;
using Bedrock.UIBuilder.Utils;

namespace Bedrock.UIBuilder.Components.Hosts
{
    using Eto.Forms;

    /// <summary>
    /// Host component — receives elements and theme, renders them
    /// in a dockable Rhino/Grasshopper panel.
    /// </summary>
    public class PanelComponent : GH_Component
    {
        /// <summary>
        /// Replaced on every solve. It holds the renderer whose controls are currently published to
        /// the panel.
        /// </summary>
        private EtoRenderer _renderer;
        /// <summary>
        /// Static, so that the panel type is registered at most once across every PanelComponent
        /// instance in the process.
        /// </summary>
        private static bool _panelRegistered;

        /// <summary>
        /// Fixed identifier of the Grove panel.
        /// </summary>
        private static readonly Guid PanelId = new("A1B2C3D4-1006-4000-9999-000000000002");

        public PanelComponent() : base("Panel", "Panel", 
            "Renders element tree in a Rhino dockable panel", "Grove", "Host")
        {
        }

        /// <summary>
        /// The renderer from the latest solve, or null before the first solve.
        /// </summary>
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

        /// <summary>
        /// Resolves the theme, filters the elements, renders them, publishes the content, and
        /// outputs this component as the host reference.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var rawElements = new List<object>();
            object themeInput = null;

            DA.GetDataList(0, rawElements);
            DA.GetData(1, ref themeInput);

            // Resolve theme
            var theme = GroveTheme.Default;
            // A bare or wrapped GroveTheme is used. Null or any other type falls back to
            // GroveTheme.Default.
            if (themeInput is GroveTheme t)
                theme = t;
            else if (themeInput is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper && wrapper.Value is GroveTheme wrappedTheme)
                theme = wrappedTheme;

            // Collect elements
            var elements = new List<IElement>();
            // Inputs that are neither an IElement nor a wrapped IElement are skipped silently.
            foreach (var raw in rawElements)
            {
                if (raw is IElement elem)
                    elements.Add(elem);
                else if (raw is Grasshopper.Kernel.Types.GH_ObjectWrapper gw && gw.Value is IElement e)
                    elements.Add(e);
            }

            // Render
            _renderer = new EtoRenderer(theme);

            Control content;
            // Only a single element is rendered without a wrapper. For zero elements the code
            // still builds an empty stack, so the panel content is never null.
            if (elements.Count == 1)
            {
                content = _renderer.Render(elements[0]);
            }
            else
            {
                // Spacing and padding are cast to int, which truncates: a theme spacing of 7.8
                // becomes 7 pixels.
                var stack = new StackLayout
                {
                    Orientation = Orientation.Vertical,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    Spacing = (int)theme.Layout.Spacing,
                    Padding = new Eto.Drawing.Padding((int)theme.Layout.Padding)
                };
                foreach (var el in elements)
                    stack.Items.Add(new StackLayoutItem(_renderer.Render(el), expand: true));
                content = stack;
            }

            // Re-solve when a rendered control's value changes
            _renderer.ValueChanged += (id, val) =>
            {
                // The id and value are ignored, so any value change in any rendered control
                // expires this component and triggers a new solve.
                ClusterSafeExpire.Expire(this);
            };

            // All panels share one content; an open panel shows it at once.
            GrovePanelHost.CurrentContent = content;
            // The flag is set after the check, so every later solve skips registration.
            if (!_panelRegistered)
                Rhino.UI.Panels.RegisterPanel(null, typeof(GrovePanelHost), "Grove", null);
            _panelRegistered = true;
            // Opens the panel by PanelId, which matches the Guid attribute on GrovePanelHost.
            Rhino.UI.Panels.OpenPanel(PanelId);

            // Outputs the component itself rather than the content, so downstream components reach
            // the controls through Renderer.
            DA.SetData(0, this);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new("A1B2C3D4-1006-4000-8000-000000000002");
        protected override System.Drawing.Bitmap Icon => null;
    }

    /// <summary>
    /// Eto.Forms panel that shows the shared Grove content.
    /// Content is stored outside the panel itself.
    /// </summary>
    [System.Runtime.InteropServices.Guid("A1B2C3D4-1006-4000-9999-000000000002")]
    internal class GrovePanelHost : Eto.Forms.Panel
    {
        /// <summary>
        /// The most recently constructed panel. CurrentContent pushes new content to it.
        /// </summary>
        private static GrovePanelHost _shown;
        /// <summary>
        /// Stored statically, so content published before any panel exists is still picked up by
        /// the panel's constructor.
        /// </summary>
        private static Eto.Forms.Control _content;

        /// <summary>
        /// Static content that is shared by every panel instance; the last PanelComponent to solve
        /// decides what the panel shows.
        /// </summary>
        internal static Eto.Forms.Control CurrentContent
        {
            get => _content;
            // Assigning the content also swaps it into the panel that is already showing, so an
            // open panel updates without being reopened.
            set { _content = value; if (_shown != null) _shown.Content = value; }
        }

        /// <summary>
        /// Records itself as the shown panel and adopts whatever content was published before it
        /// was created.
        /// </summary>
        public GrovePanelHost()
        {
            _shown = this;
            if (CurrentContent != null)
                Content = CurrentContent;
        }
    }
}
