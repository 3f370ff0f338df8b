// Stand-in for the host (Grasshopper): the component server, plug-in (assembly) info and priorities,
// settings, and the Instances entry point.
using System.Reflection;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper.Kernel
{
    public abstract partial class GH_AssemblyInfo
    {
        public virtual string Name => GetType().Assembly.GetName().Name;
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string Version => GetType().Assembly.GetName().Version.ToString();
        public string Location { get; internal set; }
        public Assembly Assembly => GetType().Assembly;
    }

    public enum GH_LoadingInstruction { Proceed, Abort }

    public abstract partial class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    public interface IGH_InstanceGuidDescription : IGH_InstanceDescription { }

    public interface IGH_ObjectProxy
    {
        Guid Guid { get; }
        IGH_InstanceDescription Desc { get; }
        GH_ObjectType Kind { get; }
        bool Obsolete { get; }
        Guid LibraryGuid { get; }
        Bitmap Icon { get; }
        string Location { get; }
        GH_Exposure Exposure { get; }
        Type Type { get; }
        IGH_DocumentObject CreateInstance();
    }

    /// <summary>A compiled object: creates instances of a public IGH_DocumentObject type.</summary>
    public partial class GH_ObjectProxy : IGH_ObjectProxy
    {
        private readonly IGH_DocumentObject _sample;
        public GH_ObjectProxy(Type type, Guid libraryGuid, string location)
        {
            Type = type;
            _sample = (IGH_DocumentObject)Activator.CreateInstance(type);
            LibraryGuid = libraryGuid;
            Location = location;
        }
        public Type Type { get; }
        public Guid Guid => _sample.ComponentGuid;
        public IGH_InstanceDescription Desc => _sample;
        public GH_ObjectType Kind => GH_ObjectType.CompiledObject;
        public bool Obsolete => _sample.Obsolete;
        public Guid LibraryGuid { get; }
        public Bitmap Icon => _sample.Icon_24x24;
        public string Location { get; }
        public GH_Exposure Exposure => _sample.Exposure;
        public IGH_DocumentObject CreateInstance() => (IGH_DocumentObject)Activator.CreateInstance(Type);
    }

    /// <summary>Holds the proxies of every object the host knows, and the libraries they came from.</summary>
    public partial class GH_ComponentServer
    {
        private readonly List<IGH_ObjectProxy> _proxies = new List<IGH_ObjectProxy>();
        private readonly List<GH_AssemblyInfo> _libraries = new List<GH_AssemblyInfo>();
        public IList<IGH_ObjectProxy> ObjectProxies => _proxies;
        public IList<GH_AssemblyInfo> Libraries => _libraries;

        /// <summary>
        /// Unlike the host, which also loads the plug-ins installed in its library folders at
        /// startup, this stub starts out knowing only the objects of its own assembly, and plug-in
        /// objects appear only after LoadLibrary.
        /// </summary>
        public GH_ComponentServer() { LoadHostObjects(); }

        /// <summary>The host's own objects: those of this assembly.</summary>
        private void LoadHostObjects() => AddProxies(typeof(GH_ComponentServer).Assembly, Guid.Empty, typeof(GH_ComponentServer).Assembly.Location);

        private void AddProxies(Assembly assembly, Guid libraryId, string location)
        {
            foreach (var t in assembly.GetExportedTypes())
            {
                if (t.IsAbstract || !typeof(IGH_DocumentObject).IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) == null) continue;
                try { _proxies.Add(new GH_ObjectProxy(t, libraryId, location)); }
                catch (Exception ex) { Console.Error.WriteLine($"Cannot load {t.FullName}: {ex.Message}"); }
            }
        }

        /// <summary>Loads a plug-in assembly (.gha): its library info, its objects, and runs its priority classes.</summary>
        public bool LoadLibrary(string path)
        {
            var assembly = Assembly.LoadFrom(path);
            var infoType = assembly.GetExportedTypes().FirstOrDefault(t => !t.IsAbstract && typeof(GH_AssemblyInfo).IsAssignableFrom(t));
            var info = infoType == null ? null : (GH_AssemblyInfo)Activator.CreateInstance(infoType);
            if (info != null) { info.Location = path; _libraries.Add(info); }
            foreach (var t in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
                if (((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad() == GH_LoadingInstruction.Abort) return false;
            AddProxies(assembly, info?.Id ?? Guid.Empty, path);
            return true;
        }

        public IGH_ObjectProxy EmitObjectProxy(Guid id) => _proxies.FirstOrDefault(p => p.Guid == id);
        public IGH_DocumentObject EmitObject(Guid id) => EmitObjectProxy(id)?.CreateInstance();
        public IGH_ObjectProxy FindObjectByName(string name, bool ignoreWhitespace, bool ignoreCase)
        {
            string Norm(string s) => ignoreWhitespace ? new string(s.Where(c => !char.IsWhiteSpace(c)).ToArray()) : s;
            var cmp = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return _proxies.FirstOrDefault(p => !p.Obsolete && string.Equals(Norm(p.Desc.Name), Norm(name), cmp))
                ?? _proxies.FirstOrDefault(p => !p.Obsolete && string.Equals(Norm(p.Desc.NickName), Norm(name), cmp));
        }
        public void Clear() { _proxies.Clear(); _libraries.Clear(); }
    }

    /// <summary>Settings: values by key, kept in memory and written to a file on WritePersistentSettings.</summary>
    public partial class GH_SettingsServer
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly string _file;
        public GH_SettingsServer(string file)
        {
            _file = file;
            if (file != null && File.Exists(file))
                foreach (var line in File.ReadAllLines(file))
                {
                    int i = line.IndexOf('=');
                    if (i > 0) _values[line.Substring(0, i)] = line.Substring(i + 1);
                }
        }
        private static string S(IConvertible v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public void SetValue(string key, bool value) => _values[key] = S(value);
        public void SetValue(string key, int value) => _values[key] = S(value);
        public void SetValue(string key, double value) => _values[key] = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        public void SetValue(string key, string value) => _values[key] = value ?? "";
        public void SetValue(string key, Color value) => _values[key] = S(value.ToArgb());
        public bool GetValue(string key, bool @default) => _values.TryGetValue(key, out var v) && bool.TryParse(v, out var b) ? b : @default;
        public int GetValue(string key, int @default) => _values.TryGetValue(key, out var v) && int.TryParse(v, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var i) ? i : @default;
        public double GetValue(string key, double @default) => _values.TryGetValue(key, out var v) && double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : @default;
        public string GetValue(string key, string @default) => _values.TryGetValue(key, out var v) ? v : @default;
        public Color GetValue(string key, Color @default) => _values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? Color.FromArgb(i) : @default;
        public void DeleteValue(string key) => _values.Remove(key);
        public void WritePersistentSettings()
        {
            if (_file == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllLines(_file, _values.Select(kv => kv.Key + "=" + kv.Value.Replace("\n", " ")));
        }
    }
}

namespace Grasshopper
{
    public static partial class Folders
    {
        /// <summary>The host's settings folder (GRASSHOPPER_SETTINGS overrides it).</summary>
        public static string SettingsFolder => Environment.GetEnvironmentVariable("GRASSHOPPER_SETTINGS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper");
    }

    public static partial class Instances
    {
        public static GH_ComponentServer ComponentServer { get; private set; } = new GH_ComponentServer();
        public static GH_DocumentServer DocumentServer { get; } = new GH_DocumentServer();
        public static GH_SettingsServer Settings { get; } = new GH_SettingsServer(Path.Combine(Folders.SettingsFolder, "grasshopper_kernel.settings"));
        public static GH_DocumentEditor DocumentEditor { get; set; }
        public static GH_Canvas ActiveCanvas => DocumentEditor?.Canvas;
        public static GH_CursorServer CursorServer { get; } = new GH_CursorServer();
        public static event Action<GH_Canvas> CanvasCreated;
        internal static void OnCanvasCreated(GH_Canvas canvas) => CanvasCreated?.Invoke(canvas);
        /// <summary>Forgets every loaded object type; a new component server holds the host's own objects.</summary>
        public static void UnloadAllObjects() => ComponentServer = new GH_ComponentServer();
    }
}
