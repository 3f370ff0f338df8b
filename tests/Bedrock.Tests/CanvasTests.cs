/*
 * Drives the plug-in's canvas features against a running host: the Change Type submenu,
 * autocomplete suggestions built from counted wires, replacement of components whose plug-in is
 * missing when a file opens, the OverSight widget, internalized-data markers and the wire-display
 * banner. Each test builds a fresh document with NewDocument, which makes it the canvas document
 * and resets the viewport so canvas coordinates equal control pixels. The constructor remembers
 * the canvas document that was showing and Dispose puts it back. Render paints the canvas into a
 * bitmap for pixel checks, and Poll repeats a UI probe from the test thread for results that
 * appear later.
 */
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Xunit;

namespace Bedrock.Tests
{
    /// <summary>Context menus, autocomplete, proxy replacement, widgets and banners (C1–C6), each on its own document.</summary>
    [Collection("Host")]
    public class CanvasTests : IDisposable
    {
        private readonly HostFixture _host;
        private readonly GH_Document _previous;
        /// <summary>
        /// The previous document is read on the UI thread so that Dispose can restore it after the
        /// test swaps in its own.
        /// </summary>
        public CanvasTests(HostFixture host) { _host = host; _previous = _host.Ui(() => Canvas.Document); }
        public void Dispose() => _host.Ui(() => Canvas.Document = _previous);

        /// <summary>
        /// Every test in the collection shares the one editor canvas of the running host.
        /// </summary>
        private static GH_Canvas Canvas => BedrockHost.Host.Editor.Canvas;

        private static GH_Document NewDocument()
        {
            var doc = new GH_Document();
            Instances.DocumentServer.AddDocument(doc);
            Canvas.Document = doc;
            // Zoom 1 with no translation makes a canvas point and a bitmap pixel the same, which
            // the pixel checks in Ink, Marker and Banner depend on.
            Canvas.Viewport.Zoom = 1; Canvas.Viewport.Tx = 0; Canvas.Viewport.Ty = 0;
            return doc;
        }

        private static T Add<T>(GH_Document doc, T obj, float x, float y) where T : IGH_DocumentObject
        {
            doc.AddObject(obj, false);
            // The pivot is set after the object joins the document. ExpireLayout then
            // PerformLayout recompute Bounds from it, so tests that read Attributes.Bounds see the
            // placed position.
            obj.Attributes.Pivot = new PointF(x, y);
            obj.Attributes.ExpireLayout();
            obj.Attributes.PerformLayout();
            return obj;
        }

        /// <summary>The item at the end of a path through a context menu's submenus, or null.</summary>
        private static ToolStripMenuItem Find(ToolStripItemCollection items, params string[] path)
        {
            ToolStripMenuItem item = null;
            foreach (var text in path)
            {
                // Matching is by prefix, and the first match at each level wins, so a label with
                // extra text after the given start still matches. A missing step returns null
                // rather than throwing.
                item = items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text.StartsWith(text));
                if (item == null) return null;
                items = item.DropDownItems;
            }
            return item;
        }

        private static Bitmap Render()
        {
            var bmp = new Bitmap(Canvas.ClientSize.Width, Canvas.ClientSize.Height);
            // The Graphics is disposed here. The caller owns the bitmap.
            using (var g = Graphics.FromImage(bmp)) Canvas.Render(g);
            return bmp;
        }

        /// <summary>
        /// The probe runs at least once. It repeats every 100 ms until done accepts the value or
        /// the deadline passes, and the last value comes back either way, so callers assert on it;
        /// with seconds = 3 that is about 30 probes.
        /// </summary>
        private static T Poll<T>(Func<T> probe, Func<T, bool> done, int seconds = 15)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            T value;
            while (!done(value = probe()) && DateTime.UtcNow < until) Thread.Sleep(100);
            return value;
        }

        [Fact]
        public void ChangeTypeOnAFloatingParamSwapsItAndKeepsItsWires()
        {
            _host.Ui(() =>
            {
                var doc = NewDocument();
                var src = Add(doc, new Param_Integer(), 0, 0);
                var num = Add(doc, new Param_Number { NickName = "N" }, 150, 0);
                var dst = Add(doc, new Param_String(), 300, 0);
                num.AddSource(src);
                dst.AddSource(num);

                // The path runs Change Type, then Grasshopper, then Text. If any step is missing,
                // Find returns null and the call on it fails the test.
                Find(Canvas.BuildContextMenu(num).Items, "Change Type", "Grasshopper", "Text").PerformClick();

                // The replacement is the one Param_String that is not dst. Single also proves only
                // one was created.
                var text = doc.Objects.OfType<Param_String>().Single(p => p != dst);
                Assert.DoesNotContain(num, doc.Objects);
                Assert.Equal(("N", new PointF(150, 0)), (text.NickName, text.Attributes.Pivot));
                Assert.Equal(new IGH_Param[] { src }, text.Sources);
                Assert.Equal(new IGH_Param[] { text }, dst.Sources);
                // A single Undo is expected to bring back the Number param and both of its wires.
                doc.Undo();
                Assert.Equal(new IGH_Param[] { num }, dst.Sources);
                Assert.Contains(num, doc.Objects);
            });
        }

        [Fact]
        public void WiresMadeAreCountedAndAnAutocompleteSuggestionPlacesAndWiresIt()
        {
            // The document is built and solved in one UI call and handed back, so the polling
            // below runs outside it and the host can process work between probes.
            var (doc, a) = _host.Ui(() =>
            {
                var d = NewDocument();
                var m1 = Add(d, new GH_MergeComponent(), 0, 0);
                var m2 = Add(d, new GH_MergeComponent(), 200, 100);
                m2.Params.Input[0].AddSource(m1.Params.Output[0]);
                d.NewSolution(false);
                return (d, m1);
            });
            var output = a.Params.Output[0];
            // The Merge suggestion under Autocomplete is expected only once the wire made above
            // has been counted. The test waits up to 15 s for it to appear.
            var item = Poll(() => _host.Ui(() => Find(Canvas.BuildContextMenu(output).Items, "Autocomplete", "Merge (")), i => i != null);
            Assert.NotNull(item);
            // The counts are kept in bedrock.db, in the Grasshopper folder under the roaming
            // application-data folder.
            Assert.True(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper", "bedrock.db")));

            _host.Ui(() => item.PerformClick());

            var placed = _host.Ui(() => doc.Objects.OfType<GH_MergeComponent>().Last());
            Assert.Equal(3, doc.ObjectCount);
            // The expected pivot (200, 0) takes m2's X (200) and m1's Y (0).
            Assert.Equal(new PointF(200, 0), placed.Attributes.Pivot);
            Assert.Equal(new IGH_Param[] { output }, placed.Params.Input[0].Sources);
        }

        [Fact]
        public void AWireCountedWhileItsDocumentWasUnsavedIsNotCountedAgainWhenTheFileIsOpened()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".gh");
            var (doc, pt, merge) = _host.Ui(() =>
            {
                var d = NewDocument();
                return (d, Add(d, new Grasshopper.Kernel.Components.ConstructPointComponent(), 0, 0), Add(d, new GH_MergeComponent(), 200, 0));
            });
            // Reads the text of the Merge suggestion for the point's output, or null when there is
            // none.
            string Label() => _host.Ui(() => Find(Canvas.BuildContextMenu(pt.Params.Output[0]).Items, "Autocomplete", "Merge (")?.Text);
            var before = Label();
            _host.Ui(() => { merge.Params.Input[0].AddSource(pt.Params.Output[0]); doc.NewSolution(false); });
            // A change of label after the wire is made shows that the wire was counted.
            var counted = Poll(Label, t => t != before);
            _host.Ui(() =>
            {
                GH_DocumentIO.SaveQuiet(doc, path);
                Instances.DocumentServer.RemoveDocument(doc);
                // The saved file is reopened as a new document and solved. The wire in it is the
                // one already counted while unsaved.
                Instances.DocumentServer.AddDocument(path, true).NewSolution(false);
            });
            File.Delete(path);
            Assert.NotEqual(before, counted);
            // A short 3 s poll for any further change. Getting the same label back means opening
            // the file did not count the wire again.
            Assert.Equal(counted, Poll(Label, t => t != counted, 3));
        }

        /// <summary>
        /// The ComponentGuid given to the placeholder. It is also the suffix of the per-rule
        /// settings key.
        /// </summary>
        private static readonly Guid MissingGuid = new Guid("1f236b21-abc9-4888-b622-98afdf08d15f");

        /// <summary>Saves a document holding a component of a missing plug-in, wired in and out, and opens it as the user does.</summary>
        private GH_Document OpenWithMissingComponent()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".gh");
            // The document is built off-canvas, then saved and opened through
            // DocumentServer.AddDocument(path, true), so the replacement that runs on opening acts
            // on it.
            var doc = _host.Ui(() =>
            {
                var saved = new GH_Document();
                var n = Add(saved, new Param_Number(), 0, 0);
                // A placeholder with one input and one output stands in for the missing component,
                // wired from n and into t.
                var proxy = Add(saved, new GH_PlaceholderComponent(MissingGuid, "AutoGraph Data Description", 1, 1), 100, 50);
                proxy.NickName = "Desc";
                var t = Add(saved, new Param_String(), 300, 0);
                proxy.Params.Input[0].AddSource(n);
                t.AddSource(proxy.Params.Output[0]);
                GH_DocumentIO.SaveQuiet(saved, path);
                return Instances.DocumentServer.AddDocument(path, true);
            });
            // The file is only needed for loading, and the opened document stays in memory.
            File.Delete(path);
            return doc;
        }

        [Fact]
        public void OpeningADocumentWithAMissingComponentReplacesItPerTheRule()
        {
            var doc = OpenWithMissingComponent();
            var generic = _host.Ui(() => doc.Objects.OfType<Param_GenericObject>().Single());
            // Three objects means the placeholder was swapped one-for-one. The generic param keeps
            // its nickname, its pivot and both wires, and the change is one undo record.
            Assert.Equal(3, doc.ObjectCount);
            Assert.Equal(("Desc", new PointF(100, 50)), (generic.NickName, generic.Attributes.Pivot));
            Assert.IsType<Param_Number>(Assert.Single(generic.Sources));
            Assert.Same(generic, Assert.Single(doc.Objects.OfType<Param_String>().Single().Sources));
            Assert.Equal(new[] { "Replace missing components" }, doc.UndoServer.UndoNames);
        }

        [Fact]
        public void ADisabledRuleLeavesTheMissingComponentInPlace()
        {
            // The key uses the "N" GUID format (32 hex digits, no hyphens). Writing false turns
            // this rule off. The finally deletes the key so later tests see the default again.
            var key = "Bedrock.ProxyReplacement.Rule." + MissingGuid.ToString("N");
            Instances.Settings.SetValue(key, false);
            try
            {
                var doc = OpenWithMissingComponent();
                // With the rule off, the placeholder is still there and nothing was recorded for
                // undo.
                Assert.Single(doc.Objects, o => o.ComponentGuid == MissingGuid);
                Assert.Empty(doc.UndoServer.UndoNames);
            }
            finally { Instances.Settings.DeleteValue(key); }
        }

        [Fact]
        public void OverSightDrawsNamesAboveObjectsWhenItsWidgetIsOn()
        {
            // Counts non-transparent pixels in a band from 20 px above the object's top down to 2
            // px above it, widened by 20 px on each side. For example, a Top of 100 scans rows 80
            // to 98.
            int Ink(Bitmap bmp, RectangleF box)
            {
                int n = 0;
                for (int x = (int)box.Left - 20; x < box.Right + 20; x++)
                    for (int y = (int)box.Top - 20; y < box.Top - 1; y++)
                        if (bmp.GetPixel(x, y).A > 0) n++;
                return n;
            }
            _host.Ui(() =>
            {
                var merge = Add(NewDocument(), new GH_MergeComponent(), 100, 100);
                var widget = Canvas.Widgets.Single(w => w.Name == "OverSight");
                // With the widget off the band must be empty, and with it on it needs more than 10
                // inked pixels. The finally turns the shared widget off again.
                Assert.Equal(0, Ink(Render(), merge.Attributes.Bounds));
                widget.Visible = true;
                try { Assert.True(Ink(Render(), merge.Attributes.Bounds) > 10); }
                finally { widget.Visible = false; }
            });
        }

        [Fact]
        public void InternalizedDataMarksOnlyObjectsHoldingLocalData()
        {
            _host.Ui(() =>
            {
                var doc = NewDocument();
                var local = Add(doc, new Param_Number(), 100, 100);
                // Only local holds persistent, internalized data. empty is an identical param with
                // none.
                local.SetPersistentData(1.0);
                var empty = Add(doc, new Param_Number(), 300, 100);
                var bmp = Render();
                // Samples the pixel 3 px right of and 21 px below the bounds' bottom-right corner.
                // It should be white for the param with local data and fully transparent for the
                // other.
                Color Marker(IGH_Param p) => bmp.GetPixel((int)p.Attributes.Bounds.Right + 3, (int)p.Attributes.Bounds.Bottom + 21);
                Assert.Equal(Color.White.ToArgb(), Marker(local).ToArgb());
                Assert.Equal(0, Marker(empty).A);
            });
        }

        [Fact]
        public void ToggleWireDisplayShowsABannerThatGoesAway()
        {
            // Each call renders a fresh bitmap on the UI thread and reads the pixel at the
            // horizontal centre, 14 px from the top. The bitmap is disposed afterwards.
            Color Banner() => _host.Ui(() => { using (var bmp = Render()) return bmp.GetPixel(bmp.Width / 2, 14); });
            _host.Ui(() =>
            {
                var doc = NewDocument();
                Add(doc, new Param_String(), 300, 300).AddSource(Add(doc, new Param_Number(), 100, 300));
                // Single requires exactly one top-level menu named Bedrock.
                var menu = BedrockHost.Host.Editor.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Bedrock");
                Find(menu.DropDownItems, "Toggle Wire Display").PerformClick();
            });
            var shown = Banner();
            // The banner pixel must be nearly opaque with a strong blue and little red. The colour
            // is printed if the check fails.
            Assert.True(shown.A > 200 && shown.B > 150 && shown.R < 50, shown.ToString());
            // Waits up to 8 s for the pixel to become fully transparent, meaning the banner has
            // gone.
            Assert.Equal(0, Poll(Banner, c => c.A == 0, 8).A);
        }
    }
}
