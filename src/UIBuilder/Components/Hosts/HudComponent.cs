/*
 * Collects an element list, an optional theme and a boundary rectangle, lays the elements out
 * inside that rectangle with HudLayout.Arrange, and hands the result to one GroveDisplayConduit
 * that the component keeps between solves. The conduit is created on the first solve that gets
 * past the boundary check and is reused afterwards; each solve overwrites its elements, theme,
 * boundary, viewport filter and enabled flag, then asks Rhino to redraw. Removal from the
 * document, and document unload or close, switch the conduit off. The component has no outputs, so
 * its only effect is the viewport overlay.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Bedrock.UIBuilder.Elements;
using Bedrock.UIBuilder.Rendering;
using Bedrock.UIBuilder.Styles;

namespace Bedrock.UIBuilder.Components.Hosts
{
    public class HudComponent : GH_Component
    {
        /// <summary>
        /// The one overlay this component owns. It stays null until a solve has a boundary, and it
        /// is set back to null when the component is removed from the document.
        /// </summary>
        private GroveDisplayConduit _conduit;

        public HudComponent() : base("HUD", "HUD", 
            "Renders element tree as a viewport DisplayConduit overlay", "Grove", "Host")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // SolveInstance reads these inputs by index from 0 to 4, so adding or reordering them
            // here means changing every DA.GetData index there as well.
            pManager.AddGenericParameter("Elements", "E", "Elements to display in viewport", GH_ParamAccess.list);
            pManager.AddGenericParameter("Theme", "T", "Grove theme (optional)", GH_ParamAccess.item);
            pManager.AddRectangleParameter("Boundary", "B", "Viewport boundary rectangle", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Enabled", "En", "Enable/disable the HUD", GH_ParamAccess.item, true);
            pManager.AddTextParameter("Viewports", "V", "Viewport name filter (wildcard)", GH_ParamAccess.item, "*");
            // Only Theme is optional. Enabled and Viewports have defaults, but Boundary has none,
            // so an unconnected boundary makes its GetData call fail.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // No output — HUD is a direct side-effect
        }

        /// <summary>
        /// Reads the inputs, picks a theme, filters the elements, arranges them and pushes
        /// everything into the shared conduit. The locals start at the same values as the parameter
        /// defaults, so a failed optional read leaves a sensible value.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var rawElements = new List<object>();
            object themeInput = null;
            var boundary = Rectangle3d.Unset;
            bool enabled = true;
            string viewportFilter = "*";

            DA.GetDataList(0, rawElements);
            DA.GetData(1, ref themeInput);
            // Returning here skips layout and the conduit update completely, so an overlay that is
            // already showing keeps its previous elements and settings until a boundary arrives.
            if (!DA.GetData(2, ref boundary))
                return;
            DA.GetData(3, ref enabled);
            DA.GetData(4, ref viewportFilter);

            var theme = GroveTheme.Default;
            // Accepts a GroveTheme either bare or wrapped in a GH_ObjectWrapper. A null input, or
            // any other type, falls back to GroveTheme.Default.
            if (themeInput is GroveTheme t)
                theme = t;
            else if (themeInput is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper && wrapper.Value is GroveTheme wrappedTheme)
                theme = wrappedTheme;

            // Collect elements
            var elements = new List<IElement>();
            // Items that are neither an IElement nor a wrapped IElement are dropped without a
            // warning. An empty list still goes on to layout and to the conduit.
            foreach (var raw in rawElements)
            {
                if (raw is IElement elem)
                    elements.Add(elem);
                else if (raw is Grasshopper.Kernel.Types.GH_ObjectWrapper gw && gw.Value is IElement e)
                    elements.Add(e);
            }

            // Layout runs before the list is handed to the conduit, and the conduit receives the
            // same list instance that Arrange was given.
            HudLayout.Arrange(elements, boundary, theme);

            // Create or update conduit
            if (_conduit == null)
                _conduit = new GroveDisplayConduit();

            // These properties are written on every solve, so the conduit always reflects the
            // latest inputs rather than accumulating them.
            _conduit.Elements = elements;
            _conduit.Theme = theme;
            _conduit.Boundary = boundary;
            _conduit.ViewportFilter = viewportFilter;
            // A false Enabled input hides the overlay but keeps the conduit, so switching it back
            // to true reuses the same object.
            _conduit.Enabled = enabled;

            // Redraw all viewports
            var doc = Rhino.RhinoDoc.ActiveDoc;
            // Without an active document no redraw is requested, and the new settings appear on
            // the next redraw Rhino makes.
            if (doc != null)
                doc.Views.Redraw();
        }

        public override void RemovedFromDocument(Grasshopper.Kernel.GH_Document document)
        {
            base.RemovedFromDocument(document);
            if (_conduit != null)
            {
                // The conduit is disabled before the reference is dropped so that it stops
                // drawing. If the component is added again, a later solve builds a new conduit.
                _conduit.Enabled = false;
                _conduit = null;
            }
        }

        /// <summary>
        /// Turns the overlay off while the document is put away or closed; when the document is shown
        /// again, a new solve turns it back on as the inputs say.
        /// </summary>
        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            base.DocumentContextChanged(document, context);
            // Nothing to switch on or off before the first successful solve.
            if (_conduit == null) return;
            if (context == GH_DocumentContext.Unloaded || context == GH_DocumentContext.Close)
                _conduit.Enabled = false;
            else if (context == GH_DocumentContext.Loaded)
                ExpireSolution(true);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new("A1B2C3D4-1006-4000-8000-000000000003");
        protected override System.Drawing.Bitmap Icon => null;
    }
}
