/*
 * Exercises each command of the Bedrock main menu on a document the test builds itself. Items are
 * clicked through the editor's real menu, and the test then checks objects, wires, undo and redo,
 * menu labels, settings and canvas state. Item walks the menu from the Bedrock entry by text
 * prefix. Mouse, Rename and MenuItem act as a user would, partly by calling protected WinForms
 * handlers through reflection. WithDialogs answers modal dialogs that a command opens, using a
 * WinForms timer that ticks while the dialog's message loop runs on the UI thread. Tests that
 * switch a shared option switch it back in a finally block, so later tests in the same host start
 * from the default.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using BedrockHost;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Bedrock.Tests
{
    /// <summary>The Bedrock menu's jobs (B1–B25): each clicks its item on a document made here and checks the document.</summary>
    [Collection("Host")]
    public class CommandTests
    {
        private readonly HostFixture _host;
        public CommandTests(HostFixture host) { _host = host; }

        private static ToolStripMenuItem Item(params string[] path)
        {
            // Every path starts at the top-level Bedrock item, so Item() with no arguments returns
            // that menu itself.
            ToolStripItemCollection items = Host.Editor.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (var name in new[] { "Bedrock" }.Concat(path))
            {
                // Prefix matching finds items whose text carries a suffix, such as "Param Display:
                // Icon" or "Port: 12345". First throws when a step is missing, which fails the
                // test at once.
                item = items.OfType<ToolStripMenuItem>().First(i => i.Text.StartsWith(name));
                items = item.DropDownItems;
            }
            return item;
        }
        private static void Click(params string[] path) => Item(path).PerformClick();

        private static GH_Document NewDoc()
        {
            var doc = new GH_Document();
            Instances.DocumentServer.AddDocument(doc);
            Host.Editor.Canvas.Document = doc;
            return doc;
        }
        private static T Add<T>(GH_Document doc, T obj, float x, float y, string nick = null) where T : IGH_DocumentObject
        {
            doc.AddObject(obj, false);
            obj.Attributes.Pivot = new PointF(x, y);
            if (nick != null) obj.NickName = nick;
            return obj;
        }
        private static Param_Number Num(GH_Document doc, string nick, float x = 0, float y = 0) => Add(doc, new Param_Number(), x, y, nick);
        private static GH_MergeComponent Merge(GH_Document doc, float x = 300, float y = 0) => Add(doc, new GH_MergeComponent(), x, y);
        /// <summary>The canvas banner's message now (read from the loaded plug-in).</summary>
        private static string Banner => (string)Plugin("Bedrock.CanvasBanner").GetProperty("Message").GetValue(null);
        /// <summary>
        /// Finds the loaded library named Bedrock and looks up a type by full name in its assembly,
        /// so tests can read plug-in state through reflection.
        /// </summary>
        private static Type Plugin(string type) => Instances.ComponentServer.Libraries.First(l => l.Name == "Bedrock").Assembly.GetType(type);
        /// <summary>
        /// Sets the selection flag on the attributes directly rather than through a canvas click.
        /// </summary>
        private static void Select(params IGH_DocumentObject[] objs) { foreach (var o in objs) o.Attributes.Selected = true; }
        /// <summary>Raises a left-button mouse event on the canvas at a control point (the viewport is reset to canvas = control).</summary>
        private static void Mouse(string name, int x, int y)
        {
            var canvas = Host.Editor.Canvas;
            // Resetting the viewport makes the x and y passed in equal canvas coordinates. B15
            // relies on this to press exactly on B's pivot.
            canvas.Viewport.Zoom = 1; canvas.Viewport.Tx = 0; canvas.Viewport.Ty = 0;
            // OnMouseDown, OnMouseMove and OnMouseUp are protected on Control, so they are reached
            // by reflection with NonPublic | Instance. Moves carry a click count of 0 and presses
            // 1.
            typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(canvas, new object[] { new MouseEventArgs(MouseButtons.Left, name == "OnMouseMove" ? 0 : 1, x, y, 0) });
        }
        /// <summary>
        /// A press and release at the same point with no move between. B22 uses it to select the
        /// point component at its pivot and then to click empty canvas.
        /// </summary>
        private static void ClickCanvas(int x, int y) { Mouse("OnMouseDown", x, y); Mouse("OnMouseUp", x, y); }
        /// <summary>An item of the context menu the host shows for an object (right-click).</summary>
        private static ToolStripItem MenuItem(IGH_DocumentObject obj, Func<ToolStripItem, bool> which) => Host.Editor.Canvas.BuildContextMenu(obj).Items.Cast<ToolStripItem>().First(which);
        /// <summary>Types a name into the context menu's name box and presses Enter.</summary>
        private static void Rename(IGH_DocumentObject obj, string name)
        {
            // The name box is the first ToolStripTextBox in the context menu.
            var box = (ToolStripTextBox)MenuItem(obj, i => i is ToolStripTextBox);
            box.Text = name;
            // Enter is delivered through the protected OnKeyDown by reflection, standing in for
            // the key a user presses to commit the name.
            typeof(ToolStripTextBox).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
        }

        /// <summary>Checks the document after undo and again after redo of the last record.</summary>
        private static void UndoRedo(GH_Document doc, Action undone, Action redone)
        {
            // Undo and redo act on the same latest record, and each callback checks the document
            // in between.
            doc.Undo();
            undone();
            doc.Redo();
            redone();
        }

        /// <summary>Runs the action while a timer answers every modal dialog it opens.</summary>
        private static void WithDialogs(Action<Form> answer, Action action)
        {
            // Ticks every 50 ms. ToList copies the open forms first, because answering a dialog
            // can close it while the loop runs.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (var f in Application.OpenForms.Cast<Form>().ToList())
                    if (f != Host.Editor && f.Visible && f.Modal) answer(f);
            };
            timer.Start();
            // Disposing the timer stops it even when the action throws, so it cannot answer
            // dialogs in later tests.
            try { action(); } finally { timer.Dispose(); }
        }
        /// <summary>
        /// Walks the control tree depth-first, each parent before its children.
        /// </summary>
        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        /// <summary>
        /// Ampersands are removed so that a mnemonic label such as "&amp;OK" matches "OK".
        /// </summary>
        private static void Press(Form form, string text) => All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
        /// <summary>
        /// Fills the first TextBox in depth-first order, then confirms with OK.
        /// </summary>
        private static void Type(Form form, string text) { All(form).OfType<TextBox>().First().Text = text; Press(form, "OK"); }

        [Fact]
        public void B01_AddParamLeftInsertsParamsBeforeTheInputsOfASelectedComponent() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var a = Add(doc, new Param_Point(), 0, 0, "A");
            var m = Merge(doc, 300, 200);
            m.Params.Input[0].AddSource(a);
            // Hiding the Merge lets the test see whether the inserted param copies that flag.
            m.Hidden = true;
            Select(m);
            Click("Add Param Left");
            var inserted = (Param_Point)m.Params.Input[0].Sources.Single();
            Assert.Equal("A", inserted.NickName);
            var port = m.Params.Input[0].Attributes.Bounds; // the new param sits 40 left of the component, level with the port it feeds
            Assert.Equal(m.Attributes.Bounds.Left - 40, inserted.Attributes.Bounds.Right, 3);
            Assert.Equal(port.Top + port.Height / 2, inserted.Attributes.Pivot.Y);
            Assert.Same(a, inserted.Sources.Single());
            Assert.True(inserted.Hidden); // copied from the owning component
            // Input 1 had no wire but still gets one inserted param. That is why the object count
            // goes from 2 to 4: a, the Merge and two new params.
            Assert.Single(m.Params.Input[1].Sources);
            Assert.Equal(4, doc.ObjectCount);
            UndoRedo(doc,
                () => { Assert.Equal(2, doc.ObjectCount); Assert.Same(a, m.Params.Input[0].Sources.Single()); },
                () => { Assert.Equal(4, doc.ObjectCount); Assert.Same(a, m.Params.Input[0].Sources.Single().Sources.Single()); });
        });

        [Fact]
        public void B02_AddParamRightInsertsAParamAfterASelectedParamKeepingTheSlot() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var x = Num(doc, "X");
            var a = Num(doc, "A", 0, 100);
            var m = Merge(doc);
            m.Params.Input[0].AddSource(x);
            m.Params.Input[0].AddSource(a);
            Select(a);
            Click("Add Param Right");
            // The new param takes a's slot at index 1 and is wired from a, while x keeps index 0.
            var inserted = m.Params.Input[0].Sources[1];
            Assert.IsType<Param_Number>(inserted);
            Assert.Equal("A", inserted.NickName);
            Assert.Same(a, inserted.Sources.Single());
            Assert.Same(x, m.Params.Input[0].Sources[0]);
            UndoRedo(doc,
                () => Assert.Equal(new IGH_Param[] { x, a }, m.Params.Input[0].Sources),
                () => Assert.Equal(new IGH_Param[] { x, inserted }, m.Params.Input[0].Sources));
        });

        [Fact]
        public void B03_RemoveParamWiresItsSourcesInOrderIntoItsRecipients() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var x = Num(doc, "X"); var a = Num(doc, "A"); var b = Num(doc, "B"); var p = Num(doc, "P", 100);
            var m = Merge(doc);
            p.AddSource(a); p.AddSource(b);
            m.Params.Input[0].AddSource(x); m.Params.Input[0].AddSource(p);
            Select(p);
            Click("Remove Param");
            // p's sources a and b take p's single slot at index 1, in p's own order, after x.
            Assert.Equal(new IGH_Param[] { x, a, b }, m.Params.Input[0].Sources);
            Assert.DoesNotContain(p, doc.Objects);
            UndoRedo(doc,
                () => { Assert.Equal(new IGH_Param[] { x, p }, m.Params.Input[0].Sources); Assert.Equal(new IGH_Param[] { a, b }, p.Sources); },
                () => Assert.Equal(new IGH_Param[] { x, a, b }, m.Params.Input[0].Sources));
        });

        [Fact]
        public void B04_LayoutSelectionPutsAChainInColumnsAndUndoRestoresEveryPosition() => _host.Ui(() =>
        {
            var doc = NewDoc();
            // The pivots are scattered on purpose. The wiring forms the chain A to B to C to input
            // 1 of the Merge.
            var a = Num(doc, "A", 0, 37); var b = Num(doc, "B", 100, 300); var c = Num(doc, "C", 250, -80); var m = Merge(doc, 400, 150);
            b.AddSource(a); c.AddSource(b); m.Params.Input[1].AddSource(c);
            var all = new IGH_DocumentObject[] { a, b, c, m };
            var before = all.Select(o => o.Attributes.Pivot).ToList();
            Select(all);
            Click("Layout Selection");
            var after = all.Select(o => o.Attributes.Pivot).ToList();
            // Each object must end up strictly to the right of its source along the chain.
            Assert.True(after[0].X < after[1].X && after[1].X < after[2].X && after[2].X < after[3].X);
            var port = m.Params.Input[1].Attributes.Bounds; // the source sits level with the port it feeds
            Assert.Equal(port.Top + port.Height / 2, c.Attributes.Pivot.Y);
            UndoRedo(doc,
                () => Assert.Equal(before, all.Select(o => o.Attributes.Pivot)),
                () => Assert.Equal(after, all.Select(o => o.Attributes.Pivot)));
            // Q already stands in its column (P's left edge + P's width + 50), so only its Y moves; undo puts it back too.
            doc.DeselectAll();
            var p = Num(doc, "P", 0, 500); var q = Num(doc, "Q", 75, 700);
            q.AddSource(p);
            Select(p, q);
            Click("Layout Selection");
            Assert.Equal(75f, q.Attributes.Pivot.X);
            // Even though Q's X did not move, undo must restore its Y as well.
            doc.Undo();
            Assert.Equal(new PointF(75, 700), q.Attributes.Pivot);
        });

        [Fact]
        public void B05_MergeInputsFeedsAnInputWithSeveralSourcesThroughANewMerge() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var a = Num(doc, "A"); var b = Num(doc, "B");
            var m = Merge(doc);
            m.Params.Input[0].AddSource(a); m.Params.Input[0].AddSource(b);
            Select(m);
            Click("Merge Inputs");
            // GetTopLevel.DocObject climbs from the new source param to the component that owns
            // it, which must be a Merge other than m.
            var merge = (IGH_Component)m.Params.Input[0].Sources.Single().Attributes.GetTopLevel.DocObject;
            Assert.NotSame(m, merge);
            Assert.Equal(new IGH_Param[] { a }, merge.Params.Input[0].Sources);
            Assert.Equal(new IGH_Param[] { b }, merge.Params.Input[1].Sources);
            UndoRedo(doc,
                () => { Assert.Equal(new IGH_Param[] { a, b }, m.Params.Input[0].Sources); Assert.Equal(3, doc.ObjectCount); },
                () => { Assert.Same(merge.Params.Output[0], m.Params.Input[0].Sources.Single()); Assert.Equal(a, merge.Params.Input[0].Sources.Single()); });
            // A plug-in's component also named Merge, with two fixed inputs, is found first: an input with three wires keeps them.
            Instances.ComponentServer.ObjectProxies.Insert(0, new GH_ObjectProxy(typeof(FixedMerge), Guid.Empty, ""));
            try
            {
                var c = Num(doc, "C");
                foreach (var s in new[] { a, b, c }) m.Params.Input[1].AddSource(s);
                Click("Merge Inputs");
                // The three wires stay on m. The count of 5 is a, b, m, the Merge made earlier and
                // c, so no further component was added.
                Assert.Equal(new IGH_Param[] { a, b, c }, m.Params.Input[1].Sources);
                Assert.Equal(5, doc.ObjectCount);
            }
            finally { Instances.ComponentServer.ObjectProxies.RemoveAt(0); }
        });
        /// <summary>A component named Merge with two fixed inputs.</summary>
        private class FixedMerge : GH_Component
        {
            public FixedMerge() : base("Merge", "Merge", "", "Test", "Test") { }
            /// <summary>
            /// A fixed GUID for the test component, distinct from Slow's.
            /// </summary>
            public override Guid ComponentGuid => new Guid("5a1e0000-0000-4000-8000-000000000002");
            protected override void RegisterInputParams(GH_InputParamManager pManager) { pManager.AddNumberParameter("A", "A", "", GH_ParamAccess.item); pManager.AddNumberParameter("B", "B", "", GH_ParamAccess.item); }
            protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddNumberParameter("R", "R", "", GH_ParamAccess.item);
            protected override void SolveInstance(IGH_DataAccess DA) { }
        }

        [Fact]
        public void B06_DuplicateCopiesTheSelectionBelowWithInnerWiresOnly() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var x = Num(doc, "X", -200); var a = Num(doc, "A"); var b = Num(doc, "B", 100);
            a.AddSource(x); b.AddSource(a);
            Select(a, b);
            Click("Duplicate");
            // Skip(3) assumes objects stay in insertion order, so the copies follow x, a and b.
            var copies = doc.Objects.Skip(3).OfType<IGH_Param>().ToList();
            Assert.Equal(new[] { "A", "B" }, copies.Select(c => c.NickName));
            Assert.True(copies[0].Attributes.Pivot.Y > a.Attributes.Bounds.Bottom);
            // The copy of A has no source because x was not selected. The copy of B is wired to
            // the copy of A, not to A.
            Assert.Empty(copies[0].Sources);
            Assert.Same(copies[0], copies[1].Sources.Single());
            UndoRedo(doc,
                () => Assert.Equal(3, doc.ObjectCount),
                () => { Assert.Equal(5, doc.ObjectCount); Assert.Same(copies[0], copies[1].Sources.Single()); });
        });

        [Fact]
        public void B07_RenameFromSourceTakesTheFirstSourcesName() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var a = Num(doc, "alpha"); var p = Num(doc, "p", 100);
            p.AddSource(a);
            Select(p);
            Click("Rename From Source");
            Assert.Equal("alpha", p.NickName);
            UndoRedo(doc, () => Assert.Equal("p", p.NickName), () => Assert.Equal("alpha", p.NickName));
        });

        [Fact]
        public void B08_RenameFromRecipientTakesTheFirstRecipientsName() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var p = Num(doc, "p"); var q = Num(doc, "beta", 100);
            q.AddSource(p);
            Select(p);
            Click("Rename From Recipient");
            Assert.Equal("beta", p.NickName);
            UndoRedo(doc, () => Assert.Equal("p", p.NickName), () => Assert.Equal("beta", p.NickName));
        });

        [Fact]
        public void B09_PropagateRenameRenamesTheChainWhileOn() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var a = Num(doc, "a"); var b = Num(doc, "b"); var c = Num(doc, "c");
            b.AddSource(a); c.AddSource(b);
            // Propagate Rename is expected to be on by default.
            Assert.True(Item("Propagate Rename").Checked);
            Rename(b, "len");
            // Renaming the middle param renames its source and its recipient too.
            Assert.Equal(new[] { "len", "len", "len" }, new[] { a, b, c }.Select(o => o.NickName));
            // A single undo is enough to bring back a's old name as well.
            UndoRedo(doc, () => Assert.Equal("a", a.NickName), () => Assert.Equal("len", c.NickName));
            // The menu shown and left with the name box focused gives the keyboard back to the canvas, for the shortcuts.
            var menu = Host.Editor.Canvas.BuildContextMenu(b);
            menu.Show(Host.Editor.Canvas, Point.Empty);
            menu.Items.OfType<ToolStripTextBox>().Single().Focus();
            menu.Close();
            // Pending messages are processed so that closing the menu has moved the focus before
            // it is checked.
            Application.DoEvents();
            Assert.True(Host.Editor.Canvas.Focused);
            // Turns the option off. The finally turns it back on for later tests.
            Click("Propagate Rename");
            try
            {
                Rename(b, "width");
                // With propagation off, only b takes the new name.
                Assert.Equal("len", a.NickName);
            }
            finally { Click("Propagate Rename"); }
        });

        [Fact]
        public void B10_ReplaceRelayPutsATypedParamInItsPlace() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var a = Num(doc, "A"); var b = Num(doc, "B", 0, 50); var relay = Add(doc, new GH_Relay(), 100, 0); var m = Merge(doc);
            relay.AddSource(a); m.Params.Input[0].AddSource(relay); m.Params.Input[0].AddSource(b);
            Select(relay);
            Click("Replace Relay");
            var param = m.Params.Input[0].Sources.First();
            // b keeps index 1. The typed param takes the relay's slot with A's nickname and is
            // wired from A.
            Assert.Same(b, m.Params.Input[0].Sources[1]);
            Assert.IsType<Param_Number>(param);
            Assert.Equal("A", param.NickName);
            Assert.Same(a, param.Sources.Single());
            Assert.DoesNotContain(relay, doc.Objects);
            UndoRedo(doc, () => Assert.Same(relay, m.Params.Input[0].Sources[0]), () => Assert.Same(param, m.Params.Input[0].Sources[0]));
        });

        [Fact]
        public void B11_ToggleWireDisplayFadesTheParamsOfASelectedComponent() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var m = Merge(doc);
            Select(m);
            Click("Toggle Wire Display");
            // Every param of the component changes, inputs and output alike, and the banner
            // reports the new mode.
            Assert.All(m.Params, p => Assert.Equal(GH_ParamWireDisplay.faint, p.WireDisplay));
            Assert.Equal("Wire Display: Faint", Banner);
            UndoRedo(doc, () => Assert.Equal(GH_ParamWireDisplay.@default, m.Params.Output[0].WireDisplay), () => Assert.Equal(GH_ParamWireDisplay.faint, m.Params.Output[0].WireDisplay));
        });

        [Fact]
        public void B12_CycleDataMappingFlattensTheInputsOfASelectedComponent() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var m = Merge(doc);
            Select(m);
            Click("Cycle Data Mapping");
            // Every input of the selected component is flattened, and the banner names the mode.
            Assert.All(m.Params.Input, p => Assert.Equal(GH_DataMapping.Flatten, p.DataMapping));
            Assert.Contains("Flatten", Banner);
            UndoRedo(doc, () => Assert.Equal(GH_DataMapping.None, m.Params.Input[1].DataMapping), () => Assert.Equal(GH_DataMapping.Flatten, m.Params.Input[1].DataMapping));
        });

        [Fact]
        public void B13_ParamDisplayTogglesSelectedParamsAndNewParamsFollow() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var a = Num(doc, "A");
            Select(a);
            // The Param Display label is read with the Bedrock menu open, where it reads Icon in
            // the default mode.
            Item().ShowDropDown();
            Assert.Equal("Param Display: Icon", Item("Param Display").Text);
            Item().HideDropDown();
            try
            {
                Click("Param Display");
                Assert.Equal(GH_IconDisplayMode.name, a.IconDisplayMode);
                UndoRedo(doc, () => Assert.Equal(GH_IconDisplayMode.application, a.IconDisplayMode), () => Assert.Equal(GH_IconDisplayMode.name, a.IconDisplayMode));
                var m = Merge(doc);
                Select(m);
                Click("Component Display");
                Assert.Equal(GH_IconDisplayMode.name, m.IconDisplayMode);
                var later = Num(doc, "later"); var laterComponent = Merge(doc);
                // Pending messages are processed before the new param and component are checked
                // for the chosen mode.
                Application.DoEvents();
                Assert.Equal(GH_IconDisplayMode.name, later.IconDisplayMode);
                Assert.Equal(GH_IconDisplayMode.name, laterComponent.IconDisplayMode);
            }
            finally { Instances.Settings.DeleteValue("Bedrock.IconDisplay.ParamMode"); Instances.Settings.DeleteValue("Bedrock.IconDisplay.ComponentMode"); }
        });

        [Fact]
        public void B14_PanelColourIsGivenToNewPanelsUntilReset() => _host.Ui(() =>
        {
            var doc = NewDoc();
            // A fresh panel's colour is the baseline that Reset must restore.
            var defaultColour = new GH_Panel().Properties.Colour;
            // The colour dialog is accepted with OK. New panels are then expected to carry the
            // ARGB value below.
            WithDialogs(f => Press(f, "OK"), () => Click("Panel Colour"));
            Assert.Equal(Color.FromArgb(255, 255, 250, 230).ToArgb(), Add(doc, new GH_Panel(), 0, 0).Properties.Colour.ToArgb());
            Assert.Equal("Panel Colour: Custom", Item("Panel Colour").Text);
            // After reset, new panels get the default colour again.
            Click("Reset Panel Colour");
            Assert.Equal(defaultColour, Add(doc, new GH_Panel(), 0, 100).Properties.Colour);
        });

        [Fact]
        public void B15_SnappingLinesADraggedObjectUpWithAnotherCentre() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var a = Num(doc, "A", 100, 100); var b = Num(doc, "B", 300, 160);
            Click("Enable Snapping");
            try
            {
                Assert.True(Item("Snap to Centers").Checked);
                // The drag starts on B's pivot (300, 160) and ends at (305, 103), 3 px below A's
                // pivot Y of 100. Snap to Centers pulls Y to 100, while X stays at the released
                // 305.
                Mouse("OnMouseDown", 300, 160);
                Mouse("OnMouseMove", 302, 130);
                Mouse("OnMouseMove", 305, 103);
                Mouse("OnMouseUp", 305, 103);
                Assert.Equal(100f, b.Attributes.Pivot.Y);
                Assert.Equal(305f, b.Attributes.Pivot.X);
            }
            finally { Click("Enable Snapping"); }
        });

        [Fact]
        public void B16_WireDisplayByLengthFadesAndHidesLongWires() => _host.Ui(() =>
        {
            var doc = NewDoc();
            // From A, the wires run about 100, 400 and 1500 px. With a faint threshold of 100,
            // near stays default, far turns faint and away is hidden.
            var a = Num(doc, "A"); var near = Num(doc, "near", 100); var far = Num(doc, "far", 400); var away = Num(doc, "away", 1500);
            near.AddSource(a); far.AddSource(a); away.AddSource(a);
            WithDialogs(f => Type(f, "100"), () => Click("Wire Display by Length", "Faint threshold"));
            Assert.Equal("Faint threshold: 100 px", Item("Wire Display by Length", "Faint threshold").Text);
            Click("Wire Display by Length", "Enabled");
            try
            {
                Assert.Equal(new[] { GH_ParamWireDisplay.@default, GH_ParamWireDisplay.faint, GH_ParamWireDisplay.hidden }, new[] { near, far, away }.Select(p => p.WireDisplay).ToArray());
                // The record is undone and redone directly, and must carry the command's name.
                var record = doc.UndoServer.FirstUndoRecord;
                Assert.Equal("Wire Display by Length", record.Name);
                record.Undo(doc);
                Assert.Equal(GH_ParamWireDisplay.@default, away.WireDisplay);
                record.Redo(doc);
                Assert.Equal(GH_ParamWireDisplay.hidden, away.WireDisplay);
            }
            finally
            {
                // Disabling comes first and the threshold is set back to 500 afterwards. After
                // that, away's wire is expected back to default.
                Click("Wire Display by Length", "Enabled");
                WithDialogs(f => Type(f, "500"), () => Click("Wire Display by Length", "Faint threshold"));
            }
            Assert.Equal(GH_ParamWireDisplay.@default, away.WireDisplay);
        });

        [Fact]
        public void B17_WireShapeChangesThePathTheCanvasDrawsForAWire() => _host.Ui(() =>
        {
            // The same wire between two fixed points is built each time. The first path, taken
            // while the shape is Default, is the baseline.
            GraphicsPath Wire() => GH_Painter.ConnectionPath(new PointF(0, 0), new PointF(200, 80), GH_WireDirection.right, GH_WireDirection.left);
            var bezier = Wire().PathPoints;
            try
            {
                Click("Wire Shape", "Line");
                Assert.True(Item("Wire Shape", "Line").Checked);
                var line = Wire();
                // The Line shape must contain straight segments and still end at the target point.
                Assert.Contains((byte)PathPointType.Line, line.PathTypes);
                Assert.Equal(new PointF(200, 80), line.PathPoints.Last());
                Click("Wire Shape", "Electric");
                Assert.NotEqual(line.PathPoints, Wire().PathPoints);
            }
            finally { Click("Wire Shape", "Default"); }
            // Back on Default, the path matches the baseline point for point.
            Assert.Equal(bezier, Wire().PathPoints);
        });

        [Fact]
        public void B18_AutoZSortPutsInnerGroupsAboveOuterOnesWhileOn() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var a = Num(doc, "A");
            (GH_Group inner, GH_Group outer) Pair()
            {
                // The outer group holds A and the inner group. The inner one is added to the
                // document first.
                var inner = new GH_Group(); inner.AddObject(a.InstanceGuid);
                var outer = new GH_Group(); outer.AddObject(a.InstanceGuid); outer.AddObject(inner.InstanceGuid);
                doc.AddObject(inner, false); doc.AddObject(outer, false);
                return (inner, outer);
            }
            Assert.True(Item("Auto Z-Sort Groups").Checked);
            var (i1, o1) = Pair();
            // With sorting on, the outer group comes before the inner one in object order,
            // although the inner was added first.
            Assert.Equal(new[] { o1, i1 }, doc.Objects.OfType<GH_Group>());
            Click("Auto Z-Sort Groups");
            try
            {
                var (i2, o2) = Pair();
                // With sorting off, the new pair stays in insertion order after the first pair.
                Assert.Equal(new[] { o1, i1, i2, o2 }, doc.Objects.OfType<GH_Group>());
            }
            finally { Click("Auto Z-Sort Groups"); }
        });

        [Fact]
        public void B19_QuickGroupSlotsGroupTheSelectionAndConfigureNamesThem() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var a = Num(doc, "A"); var b = Num(doc, "B", 100);
            Select(a, b);
            // Slot labels count from 1, and the colour lookup and settings keys count from 0, so
            // Slot 2 is GetColor(1) and Slot 1 is "GroupPreset.0".
            Click("Quick Groups", "Slot 2");
            var group = doc.Objects.OfType<GH_Group>().Single();
            Assert.Equal(new[] { a.InstanceGuid, b.InstanceGuid }, group.ObjectIDs);
            Assert.Equal(Plugin("Bedrock.Commands.GroupPresetConfig").GetMethod("GetColor").Invoke(null, new object[] { 1 }), group.Colour);
            UndoRedo(doc, () => Assert.Empty(doc.Objects.OfType<GH_Group>()), () => Assert.Contains(group, doc.Objects));
            try
            {
                // The name box is the first TextBox that is not part of an up-down control.
                WithDialogs(f => { All(f).OfType<TextBox>().First(t => !(t.Parent is UpDownBase)).Text = "Walls"; Press(f, "OK"); },
                    () => Click("Quick Groups", "Configure"));
                Assert.Equal("Slot 1: Walls", Item("Quick Groups", "Slot 1").Text);
                Click("Quick Groups", "Slot 1");
                Assert.Equal("Walls", doc.Objects.OfType<GH_Group>().Last().NickName);
            }
            finally { Instances.Settings.SetValue("Bedrock.GroupPreset.0.Name", ""); }
        });

        /// <summary>A component that takes a while to solve.</summary>
        private class Slow : GH_Component
        {
            public Slow() : base("Slow", "Slow", "Sleeps", "Test", "Test") { }
            public override Guid ComponentGuid => new Guid("5a1e0000-0000-4000-8000-000000000001");
            protected override void RegisterInputParams(GH_InputParamManager pManager) { }
            protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddNumberParameter("N", "N", "", GH_ParamAccess.item);
            /// <summary>
            /// Each solve takes about 1300 ms, longer than the 1 s limit set below.
            /// </summary>
            protected override void SolveInstance(IGH_DataAccess DA) { Thread.Sleep(1300); DA.SetData(0, 1.0); }
        }

        [Fact]
        public void B20_AntiFreezeAbortsASolutionLongerThanTheTimeout() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var first = Add(doc, new Slow(), 0, 0); var second = Add(doc, new Slow(), 0, 100);
            var spinner = (NumericUpDown)Item("AntiFreeze").DropDownItems.OfType<ToolStripControlHost>().Single().Control;
            // The spinner sets the AntiFreeze timeout in seconds. Here it is 1 s.
            spinner.Value = 1;
            try
            {
                doc.NewSolution(false);
                Application.DoEvents();
                // The first Slow finishes as Computed, and the second is left with a "Solution
                // aborted" warning.
                Assert.Equal(GH_SolutionPhase.Computed, first.Phase);
                Assert.Contains("Solution aborted", second.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
                Assert.Contains("AntiFreeze: solution aborted after 1s", Banner);
            }
            finally { spinner.Value = 2; doc.RemoveObject(first, false); doc.RemoveObject(second, false); }
        });

        [Fact]
        public void B21_McpServerStopsAndStartsAndSavesItsPort()
        {
            // A JSON-RPC 2.0 ping with id 1. Only a running server answers it.
            const string ping = "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"ping\"}";
            _host.Ui(() =>
            {
                WithDialogs(f => Type(f, "12345"), () => Click("MCP Server", "Port"));
                Assert.Equal(12345, Instances.Settings.GetValue("Bedrock.McpServer.Port", 0));
                Assert.Equal("Port: 12345", Item("MCP Server", "Port").Text);
                // A cancelling FormClosing handler keeps the editor open while Close runs. The
                // check that follows expects the port in the kernel settings file afterwards.
                FormClosingEventHandler keepOpen = (s, e) => e.Cancel = true;
                Host.Editor.FormClosing += keepOpen;
                Host.Editor.Close();
                Host.Editor.FormClosing -= keepOpen;
                Assert.Contains("Bedrock.McpServer.Port=12345", File.ReadAllLines(Path.Combine(Folders.SettingsFolder, "grasshopper_kernel.settings")));
                // The port goes back to the fixture's port, and the server is then switched off.
                WithDialogs(f => Type(f, _host.Port.ToString()), () => Click("MCP Server", "Port"));
                Click("MCP Server", "Enabled");
            });
            // With the server off, the post must throw. The finally switches it back on, and the
            // same ping must then return id 1.
            try { Assert.ThrowsAny<Exception>(() => _host.Post(ping)); }
            finally { _host.Ui(() => Click("MCP Server", "Enabled")); }
            Assert.Contains("\"id\":1", _host.Post(ping));
        }

        [Fact]
        public void B22_PreviewSelectedDrawsTheSelectedHiddenObjects() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var pt = Add(doc, new Grasshopper.Kernel.Components.ConstructPointComponent(), 200, 200);
            doc.NewSolution(false);
            ((ToolStripMenuItem)MenuItem(pt, i => i.Text == "Preview")).PerformClick();
            Assert.True(pt.Hidden);
            var view = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView;
            // Clicking at the pivot selects the point component.
            ClickCanvas(200, 200);
            Click("Preview Selected");
            try
            {
                // While it is selected, the active view's last pipeline draws a Point. Clicking
                // empty canvas clears that drawing.
                Assert.Contains(view.LastPipeline.Drawn, d => d.StartsWith("Point:"));
                ClickCanvas(600, 500);
                Assert.DoesNotContain(view.LastPipeline.Drawn, d => d.StartsWith("Point:"));
            }
            finally { Click("Preview Selected"); }
        });

        [Fact]
        public void B23_ComponentSearchSelectsTheInstancesOfAType() => _host.Ui(() =>
        {
            var doc = NewDoc();
            var a = Num(doc, "A"); var b = Num(doc, "B", 0, 100); Merge(doc);
            List<IGH_DocumentObject> selected = null;
            WithDialogs(f =>
            {
                var tree = All(f).OfType<TreeView>().Single();
                // Picks the first child node, under any top-level node, whose text begins
                // "Number".
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).First(n => n.Text.StartsWith("Number"));
                // The selection is read while the dialog is still open. After closing, nothing
                // stays selected.
                selected = doc.SelectedObjects();
                f.Close();
            }, () => Click("Component Search"));
            Assert.Equal(new IGH_DocumentObject[] { a, b }, selected);
            Assert.Empty(doc.SelectedObjects());
        });

        [Fact]
        public void B24_UnloadedComponentsListsAndRemovesAComponentWhosePluginIsMissing() => _host.Ui(() =>
        {
            var saved = new GH_Document();
            var a = Add(saved, new Param_Number(), 0, 0, "A");
            // A new random GUID each run means no loaded plug-in supplies this component. It is
            // wired from A and grouped with it.
            var ghost = Add(saved, new GH_PlaceholderComponent(Guid.NewGuid(), "Ghost", 1, 1), 200, 0);
            ghost.Params.Input[0].AddSource(a);
            var group = new GH_Group(); group.AddObject(a.InstanceGuid); group.AddObject(ghost.InstanceGuid); saved.AddObject(group, false);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".gh");
            GH_DocumentIO.SaveQuiet(saved, path);
            // The saved file is reopened, so the component comes back as a placeholder.
            var doc = Instances.DocumentServer.AddDocument(path, true);
            var missing = doc.Objects.OfType<GH_PlaceholderComponent>().Single();
            int listed = -1;
            bool jumped = false;
            WithDialogs(f =>
            {
                var list = All(f).OfType<ListView>().Single();
                // The list should hold one entry. Jump To must select the placeholder before
                // Remove deletes it.
                listed = list.Items.Count;
                list.Items[0].Selected = true;
                Press(f, "Jump To");
                jumped = missing.Attributes.Selected;
                Press(f, "Remove");
                f.Close();
            }, () => Click("Unloaded Components"));
            Assert.Equal(1, listed);
            Assert.True(jumped);
            // Two objects remain: A and the group, which now lists only A.
            Assert.Equal(2, doc.ObjectCount);
            var readGroup = doc.Objects.OfType<GH_Group>().Single();
            Assert.Single(readGroup.ObjectIDs);
            UndoRedo(doc,
                () => { Assert.Single(missing.Params.Input[0].Sources); Assert.Equal(2, readGroup.ObjectIDs.Count); },
                () => { Assert.Empty(doc.Objects.OfType<GH_PlaceholderComponent>()); Assert.Single(readGroup.ObjectIDs); });
        });

        [Fact]
        public void B25_ReloadGrasshopperReopensTheDocumentsFromTheirFilesUnlessCancelled() => _host.Ui(() =>
        {
            var doc = NewDoc();
            Num(doc, "A");
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".gh");
            GH_DocumentIO.SaveQuiet(doc, path);
            // The component server is kept so the test can tell whether a reload replaced it.
            var server = Instances.ComponentServer;
            // An unsaved change, so reloading must ask about saving.
            Num(doc, "unsaved");
            // The dialog titled Refresher is accepted and the save prompt is cancelled. Nothing is
            // reloaded and the same server remains.
            WithDialogs(f => Press(f, f.Text == "Refresher" ? "OK" : "Cancel"), () => Click("Reload Grasshopper"));
            Assert.Contains(doc, Instances.DocumentServer);
            Assert.Same(server, Instances.ComponentServer);

            // Answering No discards the change. The document is reopened from its file without
            // "unsaved", and the plug-in and exactly one Bedrock menu are loaded again.
            WithDialogs(f => Press(f, f.Text == "Refresher" ? "OK" : "No"), () => Click("Reload Grasshopper"));
            var reopened = Instances.DocumentServer.Single(d => d.FilePath == path);
            Assert.NotSame(doc, reopened);
            Assert.Equal(new[] { "A" }, reopened.Objects.Select(o => o.NickName));
            Assert.DoesNotContain(doc, Instances.DocumentServer);
            Assert.Contains(Instances.ComponentServer.Libraries, l => l.Name == "Bedrock");
            Assert.Single(Host.Editor.MainMenuStrip.Items.OfType<ToolStripMenuItem>(), i => i.Text == "Bedrock");
        });
    }
}
