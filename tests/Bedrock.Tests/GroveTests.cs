/*
 * Builds small Grasshopper definitions from the plug-in's Grove components and checks what they
 * output once solved. Each test does its canvas work inside the fixture's Ui call, so editing the
 * document, solving it and reading outputs all happen on the host's UI thread, and only plain
 * values come back for the assertions. NewDoc makes a fresh document current, Place emits a
 * component by GUID, Feed and Wire connect its inputs, and NewSolution computes the graph. Out,
 * Single and P then read the results, matching plug-in types by their type name.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Xunit;

namespace Bedrock.Tests
{
    /// <summary>The Grove components placed on the canvas, wired and solved as the user does.</summary>
    [Collection("Host")]
    public class GroveTests
    {
        /// <summary>
        /// The one shared host, the same instance for every test in the Host collection.
        /// </summary>
        private readonly HostFixture _host;
        public GroveTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Registers the document and shows it on the editor's canvas, making it the current one;
        /// the previous document is not removed from the server, which E8 relies on to put a
        /// document away and bring it back.
        /// </summary>
        private static GH_Document NewDoc()
        {
            var doc = new GH_Document();
            Instances.DocumentServer.AddDocument(doc);
            BedrockHost.Host.Editor.Canvas.Document = doc;
            return doc;
        }

        /// <summary>Places a Grove component by its GUID (group 1001..1007, number).</summary>
        private static IGH_Component Place(GH_Document doc, int group, int n)
        {
            // The group fills the GUID's second block and n is zero-padded to twelve digits, so
            // group 1001, n 6 gives A1B2C3D4-1001-4000-8000-000000000006; the emitted object is
            // cast to a component.
            var c = (IGH_Component)Instances.ComponentServer.EmitObject(new Guid($"A1B2C3D4-{group}-4000-8000-{n:D12}"));
            doc.AddObject(c, false);
            return c;
        }

        /// <summary>Wires a param holding the values into the input.</summary>
        private static void Feed(GH_Document doc, IGH_Component c, int input, params object[] values)
        {
            // Each call makes its own generic param holding all the values as one list, so
            // Feed(doc, r, 0, "A", "B", "C") gives that input three items, and a second Feed on
            // the same input adds another source rather than replacing the first.
            var p = new Param_GenericObject();
            p.SetPersistentData(values);
            doc.AddObject(p, false);
            c.Params.Input[input].AddSource(p);
        }

        /// <summary>
        /// Takes the source's first output; AddSource appends, so two components wired into one
        /// input both stay connected, and E3 checks that they come back in wiring order.
        /// </summary>
        private static void Wire(IGH_Component from, IGH_Component to, int input) => to.Params.Input[input].AddSource(from.Params.Output[0]);

        /// <summary>
        /// AllData(true) flattens every branch and skips nulls, and ScriptVariable unwraps each goo
        /// to the value a script would see, so doubles, rectangles and plug-in objects come back
        /// directly.
        /// </summary>
        private static List<object> Out(IGH_Component c, int output = 0) =>
            c.Params.Output[output].VolatileData.AllData(true).Select(g => g.ScriptVariable()).ToList();

        private static object Single(IGH_Component c, string typeName)
        {
            // Fails unless the output holds exactly one item, and compares the simple type name
            // without its namespace.
            var o = Assert.Single(Out(c));
            Assert.Equal(typeName, o.GetType().Name);
            return o;
        }

        /// <summary>Reads a property path ("Font.Size") of a plug-in object, which the tests know only by reflection.</summary>
        private static object P(object o, string path) =>
            path.Split('.').Aggregate(o, (v, name) => v.GetType().GetProperty(name).GetValue(v));

        /// <summary>
        /// Single throws when no visible window or more than one carries the title; hidden windows
        /// with that title are ignored.
        /// </summary>
        private static Eto.Forms.Window Shown(string title) =>
            Eto.Forms.Application.Instance.Windows.Single(w => w.Title == title && w.Visible);

        [Fact]
        public void E1_InputComponentsOutputTheirElements()
        {
            var (slider, radio) = _host.Ui(() =>
            {
                var doc = NewDoc();
                var s = Place(doc, 1001, 1);
                // Inputs 0 to 5 take label, minimum, maximum, step, value and orientation, the
                // order in which the assertion reads them back; the integer 1 for orientation
                // comes back as Vertical.
                Feed(doc, s, 0, "Size"); Feed(doc, s, 1, 10.0); Feed(doc, s, 2, 20.0); Feed(doc, s, 3, 0.5); Feed(doc, s, 4, 15.0); Feed(doc, s, 5, 1);
                var r = Place(doc, 1001, 6);
                Feed(doc, r, 0, "A", "B", "C"); Feed(doc, r, 1, 2);
                doc.NewSolution(false);
                return (Single(s, "SliderElement"), Single(r, "RadioGroupElement"));
            });
            // Joins the six properties with spaces, so the doubles print as 10, 20, 0.5 and 15.
            Assert.Equal("Size 10 20 0.5 15 Vertical", string.Join(" ", "Label Min Max Step Value Orientation".Split(' ').Select(n => P(slider, n))));
            Assert.Equal(new[] { "A", "B", "C" }, P(radio, "Items"));
            Assert.Equal(2, P(radio, "SelectedIndex"));
        }

        [Fact]
        public void E2_DisplayComponentsOutputTheirElements()
        {
            var (bar, label) = _host.Ui(() =>
            {
                var doc = NewDoc();
                var b = Place(doc, 1002, 2);
                Feed(doc, b, 0, 1.0, 2.0, 3.0);
                var l = Place(doc, 1002, 1);
                Feed(doc, l, 0, "one", "two"); Feed(doc, l, 1, 1);
                doc.NewSolution(false);
                return (Single(b, "BarChartElement"), Single(l, "LabelElement"));
            });
            // Values comes back as a data tree; flattening its branches in path order gives the
            // three fed numbers.
            var values = (DataTree<double>)P(bar, "Values");
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, values.Paths.SelectMany(p => values.Branch(p)));
            Assert.Equal(new[] { "one", "two" }, P(label, "Text"));
            // The 1 fed to the label's second input comes back as the direction TTB.
            Assert.Equal("TTB", P(label, "Direction").ToString());
        }

        [Fact]
        public void E3_LayoutComponentsHoldTheirChildren()
        {
            var stack = _host.Ui(() =>
            {
                var doc = NewDoc();
                var a = Place(doc, 1001, 2);
                var b = Place(doc, 1001, 4);
                var s = Place(doc, 1003, 1);
                // Both elements go into input 0 and become the stack's children in wiring order;
                // the 1 on input 1 gives the orientation Horizontal that is asserted below.
                Wire(a, s, 0); Wire(b, s, 0); Feed(doc, s, 1, 1);
                doc.NewSolution(false);
                return Single(s, "StackElement");
            });
            Assert.Equal("Horizontal", P(stack, "Orientation").ToString());
            Assert.Equal(new[] { "ButtonElement", "CheckBoxElement" }, ((System.Collections.IEnumerable)P(stack, "Children")).Cast<object>().Select(c => c.GetType().Name));
        }

        [Fact]
        public void E4_TilingComponentsSplitTheBoundary()
        {
            var (bounds, tiles) = _host.Ui(() =>
            {
                var doc = NewDoc();
                // The first tiling component gets no inputs; its single rectangle is compared
                // below with the active viewport's size.
                var v = Place(doc, 1004, 1);
                var h = Place(doc, 1004, 2);
                // A 100 by 50 rectangle, 1 and 3 on input 1 and 5 on input 2. The expected numbers
                // fit this reading: 100 less three gaps of 5 leaves 85, and a 1:3 split gives
                // 21.25 and 63.75; the first tile starts at x 5 and the second at 5 + 21.25 + 5 =
                // 31.25.
                Feed(doc, h, 0, new Rectangle3d(Plane.WorldXY, 100, 50)); Feed(doc, h, 1, 1.0, 3.0); Feed(doc, h, 2, 5.0);
                doc.NewSolution(false);
                return ((Rectangle3d)Assert.Single(Out(v)), Out(h).Cast<Rectangle3d>().ToList());
            });
            var size = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Size;
            // The rectangle's widths are truncated to int to compare with the viewport's integer
            // pixel size.
            Assert.Equal((size.Width, size.Height), ((int)bounds.Width, (int)bounds.Height));
            Assert.Equal(new[] { 21.25, 63.75 }, tiles.Select(t => t.Width));
            Assert.Equal(new[] { 5.0, 31.25 }, tiles.Select(t => t.Corner(0).X));
        }

        [Fact]
        public void E5_StyleComponentsMakeATheme()
        {
            var theme = _host.Ui(() =>
            {
                var doc = NewDoc();
                var f = Place(doc, 1005, 1);
                Feed(doc, f, 1, 20.0); Feed(doc, f, 2, true);
                var p = Place(doc, 1005, 2);
                Feed(doc, p, 0, 7); Feed(doc, p, 4, Color.Red, Color.Blue);
                var t = Place(doc, 1005, 7);
                // The font gets size 20 and bold on inputs 1 and 2, and the palette gets seed 7
                // and two base colours; f is wired into both theme inputs 0 and 1, which is why
                // Font.Size and ChartFont.Size both read 20.
                Wire(f, t, 0); Wire(f, t, 1); Wire(p, t, 4);
                doc.NewSolution(false);
                return Single(t, "GroveTheme");
            });
            Assert.Equal((20.0, true), ((double)P(theme, "Font.Size"), (bool)P(theme, "Font.Bold")));
            Assert.Equal(7, P(theme, "Palette.Seed"));
            // Colours are compared as ARGB integers, because Color equality also compares the
            // colour's name.
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb() }, ((List<Color>)P(theme, "Palette.BaseColors")).Select(c => c.ToArgb()));
            Assert.Equal(20.0, P(theme, "ChartFont.Size"));
        }

        [Fact]
        public void E6_SaveThemeAndLoadThemeRoundTripAFile()
        {
            // A new GUID in the file name keeps runs from sharing a file in the temp folder; the
            // file is deleted after the assertions.
            var path = Path.Combine(Path.GetTempPath(), "grove-" + Guid.NewGuid().ToString("N") + ".xml");
            var loaded = _host.Ui(() =>
            {
                var doc = NewDoc();
                var f = Place(doc, 1005, 1);
                // Face on input 0 and colour on input 5 of the font component; no palette
                // component is wired in.
                Feed(doc, f, 0, "Courier"); Feed(doc, f, 5, Color.FromArgb(10, 20, 30));
                var t = Place(doc, 1005, 7);
                Wire(f, t, 0);
                var save = Place(doc, 1005, 8);
                Wire(t, save, 0); Feed(doc, save, 1, path);
                var load = Place(doc, 1005, 9);
                // Load is fed from the save component, so theme, save and load solve in that order
                // within the one NewSolution.
                Wire(save, load, 0);
                doc.NewSolution(false);
                return Single(load, "GroveTheme");
            });
            Assert.True(File.Exists(path));
            Assert.Equal(("Courier", Color.FromArgb(10, 20, 30).ToArgb()), ((string)P(loaded, "Font.Face"), ((Color)P(loaded, "Font.Color")).ToArgb()));
            // No palette was wired, yet the theme read back from the file holds Teal and Coral as
            // its base colours.
            Assert.Equal(new[] { Color.Teal.ToArgb(), Color.Coral.ToArgb() }, ((List<Color>)P(loaded, "Palette.BaseColors")).Select(c => c.ToArgb()));
            File.Delete(path);
        }

        [Fact]
        public void E7_PanelAndWindowShowTheElementsAsEtoControls()
        {
            var (panel, window) = _host.Ui(() =>
            {
                var doc = NewDoc();
                var s = Place(doc, 1001, 1);
                var t = Place(doc, 1001, 3);
                var d = Place(doc, 1002, 9);
                var p = Place(doc, 1006, 2);
                // The panel gets three elements; below, the window gets a stack holding two of
                // them plus a Range2D element.
                Wire(s, p, 0); Wire(t, p, 0); Wire(d, p, 0);
                var stack = Place(doc, 1003, 1);
                Wire(s, stack, 0); Wire(d, stack, 0);
                var r = Place(doc, 1001, 11);
                var w = Place(doc, 1006, 1);
                Wire(stack, w, 0); Wire(r, w, 0);
                doc.NewSolution(false);
                // The panel's output is the panel component itself, the value E9 and E10 wire into
                // a query's second input.
                Assert.Same(p, Assert.Single(Out(p)));
                // Each RunIteration lets Eto process pending show and layout events, so both
                // windows exist and their controls have sizes before they are measured.
                for (int i = 0; i < 20; i++) Eto.Forms.Application.Instance.RunIteration();
                // The divider and the sliders (Range2D's too) span the window (less the padding), as laid out on screen.
                string Controls(Eto.Forms.Window win) => string.Join(",", ((Eto.Forms.Container)win.Content).Children
                    .Where(c => c is Eto.Forms.Slider || c is Eto.Forms.TextBox || c is Eto.Forms.Drawable).Select(c => c.GetType().Name + (c is Eto.Forms.TextBox ? "" : ":" + (win.Width - c.Width))));
                return (Controls(Shown("Grove")), Controls(Shown("Grove Window")));
            });
            // In the panel each measured control is 16 narrower than the window; in the window the
            // two controls inside the stack are 32 narrower and Range2D's two sliders 16.
            Assert.Equal("Slider:16,TextBox,Drawable:16", panel);
            Assert.Equal("Slider:32,Drawable:32,Slider:16,Slider:16", window);
        }

        [Fact]
        public void E8_HudDrawsTheElementsInTheViewport()
        {
            var (drawn, away, back, closed) = _host.Ui(() =>
            {
                var doc = NewDoc();
                var l = Place(doc, 1002, 1);
                Feed(doc, l, 0, "Hello");
                var b = Place(doc, 1002, 10);
                Feed(doc, b, 0, 0.5);
                var d = Place(doc, 1002, 9);
                var hud = Place(doc, 1006, 3);
                Wire(l, hud, 0); Wire(b, hud, 0); Wire(d, hud, 0); Feed(doc, hud, 2, new Rectangle3d(Plane.WorldXY, 200, 102));
                doc.NewSolution(false);
                var views = Rhino.RhinoDoc.ActiveDoc.Views;
                // Redraws, then copies the last pipeline's drawn list, so each snapshot stays as
                // it was after later redraws.
                List<string> Redrawn() { views.Redraw(); return views.ActiveView.LastPipeline.Drawn.ToList(); }
                var drawnNow = Redrawn();
                // The document is put away (another one shown), shown again, then closed.
                NewDoc();
                // NewDoc has replaced the canvas document while doc stays registered, which is the
                // away state.
                var awayNow = Redrawn();
                // Showing doc again must bring back exactly the first drawing, which the equality
                // with drawn checks.
                BedrockHost.Host.Editor.Canvas.Document = doc;
                var backNow = Redrawn();
                // Removing doc from the server is the closed state.
                Instances.DocumentServer.RemoveDocument(doc);
                return (drawnNow, awayNow, backNow, Redrawn());
            });
            // The divider's line spans the Boundary input (less the spacing) in the bottom of three tiles;
            // the text sits on the top tile's corner (6,70), taken to the 600-pixel-high viewport's screen.
            Assert.Equal(new[] { "Text2d: Hello at 6,530", "MeshFalseColors: 4 vertices, colour FFD3D3D3", "MeshFalseColors: 4 vertices, colour FF0078D4", "Line: 6,19,0,194,19,0" }, drawn);
            // The overlay stops while its document is away or closed, and comes back with it.
            Assert.DoesNotContain(drawn[0], away);
            Assert.Equal(drawn, back);
            Assert.DoesNotContain(drawn[0], closed);
        }

        [Fact]
        public void E9_QueryReadsTheShownControlAfterTheUserChangesIt()
        {
            var (before, after, shown) = _host.Ui(() =>
            {
                var doc = NewDoc();
                var s = Place(doc, 1001, 1);
                // A slider without a step: its 100 positions share the span 0..10.
                var z = Place(doc, 1001, 1);
                // Max 10, step 0 and value 5 on inputs 2 to 4; with 100 positions over 0..10, the
                // value 5 sits at position 50 and position 80 reads as 8.
                Feed(doc, z, 2, 10.0); Feed(doc, z, 3, 0.0); Feed(doc, z, 4, 5.0);
                var p = Place(doc, 1006, 2);
                Wire(s, p, 0); Wire(z, p, 0);
                var q = Place(doc, 1007, 1);
                // Each query gets the element on input 0 and the panel that shows it on input 1.
                Wire(s, q, 0); Wire(p, q, 1);
                var qz = Place(doc, 1007, 1);
                Wire(z, qz, 0); Wire(p, qz, 1);
                doc.NewSolution(false);
                // First read: s, left at its defaults, gives 50, and z gives 5.
                var first = (Assert.Single(Out(q)), Assert.Single(Out(qz)));
                List<Eto.Forms.Slider> Sliders() => ((Eto.Forms.Container)Shown("Grove").Content).Children.OfType<Eto.Forms.Slider>().ToList();
                // Sets the shown Eto sliders as a drag would; no NewSolution is called after this,
                // yet the reads below must see 80 and 8.
                Sliders()[0].Value = 80;
                Sliders()[1].Value = 80;
                return (first, (Assert.Single(Out(q)), Assert.Single(Out(qz))), Sliders().Select(x => x.Value).ToList());
            });
            Assert.Equal((50.0, 5.0), ((double)before.Item1, (double)before.Item2));
            Assert.Equal((80.0, 8.0), ((double)after.Item1, (double)after.Item2));
            Assert.Equal(new[] { 80, 80 }, shown);
        }

        [Fact]
        public void E10_SetChangesTheShownControl()
        {
            var (shown, element, queried) = _host.Ui(() =>
            {
                var doc = NewDoc();
                // Three radio items with no selected index fed; the set component then writes 2
                // through the panel.
                var c = Place(doc, 1001, 6);
                Feed(doc, c, 0, "A", "B", "C");
                var p = Place(doc, 1006, 2);
                Wire(c, p, 0);
                var q = Place(doc, 1007, 1);
                Wire(c, q, 0); Wire(p, q, 1);
                var set = Place(doc, 1007, 2);
                Wire(c, set, 0); Wire(p, set, 1); Feed(doc, set, 2, 2);
                doc.NewSolution(false);
                var buttons = ((Eto.Forms.Container)Shown("Grove").Content).Children.OfType<Eto.Forms.RadioButton>().ToList();
                // The same selection seen three ways: the checked button's index in the shown
                // group, the element's SelectedIndex and the query's output; all three must be 2.
                return (buttons.FindIndex(b => b.Checked), P(Single(c, "RadioGroupElement"), "SelectedIndex"), Assert.Single(Out(q)));
            });
            Assert.Equal(2, shown);
            Assert.Equal(2, element);
            Assert.Equal(2, queried);
        }

        [Fact]
        public void QueryReachesInputsShownInsideAWrapperLayout()
        {
            var (range, radio) = _host.Ui(() =>
            {
                var doc = NewDoc();
                // The Range2D gets no inputs and its query reads (0.5, 0.5); the radio group's
                // query reads the fed index 1.
                var r2 = Place(doc, 1001, 11);
                var rg = Place(doc, 1001, 6);
                Feed(doc, rg, 0, "A", "B", "C"); Feed(doc, rg, 1, 1);
                var p = Place(doc, 1006, 2);
                Wire(r2, p, 0); Wire(rg, p, 0);
                var q1 = Place(doc, 1007, 1);
                Wire(r2, q1, 0); Wire(p, q1, 1);
                var q2 = Place(doc, 1007, 1);
                Wire(rg, q2, 0); Wire(p, q2, 1);
                doc.NewSolution(false);
                return (Assert.Single(Out(q1)), Assert.Single(Out(q2)));
            });
            Assert.Equal(new Point2d(0.5, 0.5), range);
            Assert.Equal(1, radio);
        }
    }
}
