// The example host: does Grasshopper's part so that Bedrock can run over the stand-in in stubs/.
// It starts Eto's platform, loads Bedrock.gha as Grasshopper loads a plug-in (library info, objects,
// priority classes, widgets), opens the editor on a new document (or the files given) and runs the UI loop.
using System.Reflection;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Widgets;
using Grasshopper.Kernel;

namespace BedrockHost
{
    public static class Host
    {
        private static readonly List<string> _libraries = new List<string>();
        public static GH_DocumentEditor Editor { get; private set; }

        [STAThread]
        public static void Main(string[] args)
        {
            Open(args);
            Application.Run(Editor);
        }

        /// <summary>Starts Eto, loads the plug-ins beside the host and opens the editor (on the calling thread, which becomes the UI thread).</summary>
        public static void Open(IEnumerable<string> files)
        {
            StartEto();
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            _libraries.AddRange(Directory.GetFiles(dir, "*.gha"));
            RhinoApp_Register();
            LoadLibraries();
            Editor = new GH_DocumentEditor();
            Rhino.RhinoApp.UiThreadControl = Editor;
            var handle = Editor.Handle;
            AddWidgets();
            AddFileMenu();
            var paths = files.Where(File.Exists).ToList();
            foreach (var path in paths) Instances.DocumentServer.AddDocument(path, true);
            if (paths.Count == 0)
            {
                var doc = new GH_Document();
                Instances.DocumentServer.AddDocument(doc);
                Editor.Canvas.Document = doc;
            }
        }

        /// <summary>File ▸ Open… and Save As…: documents are read from and written to files.</summary>
        private static void AddFileMenu()
        {
            var file = (ToolStripMenuItem)Editor.MainMenuStrip.Items[0];
            file.DropDownItems.Add("Open…", null, (s, e) =>
            {
                using var dialog = new OpenFileDialog { Filter = "Grasshopper files (*.gh)|*.gh|All files|*.*" };
                if (dialog.ShowDialog(Editor) == DialogResult.OK) Instances.DocumentServer.AddDocument(dialog.FileName, true);
            });
            file.DropDownItems.Add("Save As…", null, (s, e) =>
            {
                var doc = Editor.Canvas.Document;
                using var dialog = new SaveFileDialog { Filter = "Grasshopper files (*.gh)|*.gh", FileName = doc?.DisplayName };
                if (doc != null && dialog.ShowDialog(Editor) == DialogResult.OK) GH_DocumentIO.SaveQuiet(doc, dialog.FileName);
            });
        }

        private static void StartEto()
        {
            new Eto.Forms.Application(new Eto.GtkSharp.Platform());
            // Application.Run is not called (the WinForms loop pumps Eto), so this thread is named
            // Eto's UI thread here: Invoke from it then runs at once instead of waiting on the loop.
            Eto.GtkSharp.Forms.ApplicationHandler.MainThreadID = Thread.CurrentThread.ManagedThreadId;
            var pump = new System.Windows.Forms.Timer { Interval = 20 };
            pump.Tick += (s, e) => Eto.Forms.Application.Instance.RunIteration();
            pump.Start();
        }

        private static void LoadLibraries()
        {
            foreach (var path in _libraries)
                if (!Instances.ComponentServer.LoadLibrary(path))
                    Console.Error.WriteLine("Loading aborted by " + path);
        }

        /// <summary>Every public widget type of a loaded plug-in goes onto the canvas.</summary>
        private static void AddWidgets()
        {
            foreach (var lib in Instances.ComponentServer.Libraries)
                foreach (var t in lib.Assembly.GetExportedTypes().Where(t => !t.IsAbstract && typeof(GH_Widget).IsAssignableFrom(t)))
                    if (Editor.Canvas.Widgets.All(w => w.GetType() != t))
                        Editor.Canvas.Widgets.Add((GH_Widget)Activator.CreateInstance(t));
        }

        /// <summary>Rhino's Grasshopper plug-in object: loads and shows the editor.</summary>
        private static void RhinoApp_Register() => Rhino.RhinoApp.RegisterPlugInObject("Grasshopper", new GrasshopperPlugIn());

        public class GrasshopperPlugIn
        {
            public void LoadEditor()
            {
                if (Instances.ComponentServer.Libraries.Count == 0) LoadLibraries();
                AddWidgets();
            }
            public void ShowEditor() { Editor.Show(); Editor.Activate(); }
        }
    }
}
