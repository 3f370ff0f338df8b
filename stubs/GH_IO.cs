// Stand-in for the host (GH_IO): chunked archives that objects write to and read from, kept as XML on disk.
using System.Xml.Linq;

namespace GH_IO
{
    public interface GH_ISerializable
    {
        bool Write(Serialization.GH_IWriter writer);
        bool Read(Serialization.GH_IReader reader);
    }
}

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetInt32(string name, int value);
        void SetInt32(string name, int index, int value);
        void SetDouble(string name, double value);
        void SetBoolean(string name, bool value);
        void SetString(string name, string value);
        void SetString(string name, int index, string value);
        void SetGuid(string name, Guid value);
        void SetGuid(string name, int index, Guid value);
        GH_IWriter CreateChunk(string name);
        GH_IWriter CreateChunk(string name, int index);
    }

    public interface GH_IReader
    {
        bool ItemExists(string name);
        bool ItemExists(string name, int index);
        int GetInt32(string name);
        int GetInt32(string name, int index);
        double GetDouble(string name);
        bool GetBoolean(string name);
        string GetString(string name);
        string GetString(string name, int index);
        Guid GetGuid(string name);
        Guid GetGuid(string name, int index);
        GH_IReader FindChunk(string name);
        GH_IReader FindChunk(string name, int index);
        IList<GH_IReader> Chunks { get; }
        string ArchiveName { get; }
    }

    /// <summary>A chunk of named items and sub-chunks.</summary>
    public partial class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, string> _items = new Dictionary<string, string>();
        private readonly List<(string key, GH_Chunk chunk)> _chunks = new List<(string, GH_Chunk)>();
        public GH_Chunk(string name) { ArchiveName = name; }
        public string ArchiveName { get; }
        private static string Key(string name, int index) => name + "[" + index + "]";
        private static string S(IConvertible v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public void SetInt32(string name, int value) => _items[name] = S(value);
        public void SetInt32(string name, int index, int value) => _items[Key(name, index)] = S(value);
        public void SetDouble(string name, double value) => _items[name] = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        public void SetBoolean(string name, bool value) => _items[name] = S(value);
        public void SetString(string name, string value) => _items[name] = value ?? "";
        public void SetString(string name, int index, string value) => _items[Key(name, index)] = value ?? "";
        public void SetGuid(string name, Guid value) => _items[name] = value.ToString();
        public void SetGuid(string name, int index, Guid value) => _items[Key(name, index)] = value.ToString();
        public GH_IWriter CreateChunk(string name) => AddChunk(name);
        public GH_IWriter CreateChunk(string name, int index) => AddChunk(Key(name, index));
        private GH_Chunk AddChunk(string key) { var c = new GH_Chunk(key); _chunks.Add((key, c)); return c; }

        public bool ItemExists(string name) => _items.ContainsKey(name);
        public bool ItemExists(string name, int index) => _items.ContainsKey(Key(name, index));
        private string Get(string key) => _items.TryGetValue(key, out var v) ? v : throw new KeyNotFoundException("No item named " + key);
        public int GetInt32(string name) => int.Parse(Get(name), System.Globalization.CultureInfo.InvariantCulture);
        public int GetInt32(string name, int index) => GetInt32(Key(name, index));
        public double GetDouble(string name) => double.Parse(Get(name), System.Globalization.CultureInfo.InvariantCulture);
        public bool GetBoolean(string name) => bool.Parse(Get(name));
        public string GetString(string name) => Get(name);
        public string GetString(string name, int index) => Get(Key(name, index));
        public Guid GetGuid(string name) => Guid.Parse(Get(name));
        public Guid GetGuid(string name, int index) => Guid.Parse(Get(Key(name, index)));
        public GH_IReader FindChunk(string name) => _chunks.FirstOrDefault(c => c.key == name).chunk;
        public GH_IReader FindChunk(string name, int index) => FindChunk(Key(name, index));
        public IList<GH_IReader> Chunks => _chunks.Select(c => (GH_IReader)c.chunk).ToList();

        public XElement ToXml() => new XElement("chunk", new XAttribute("name", ArchiveName),
            _items.Select(i => new XElement("item", new XAttribute("name", i.Key), i.Value)),
            _chunks.Select(c => c.chunk.ToXml()));
        public static GH_Chunk FromXml(XElement e)
        {
            var c = new GH_Chunk((string)e.Attribute("name"));
            foreach (var i in e.Elements("item")) c._items[(string)i.Attribute("name")] = i.Value;
            foreach (var s in e.Elements("chunk")) { var sub = FromXml(s); c._chunks.Add((sub.ArchiveName, sub)); }
            return c;
        }
    }

    /// <summary>A whole archive: the root chunk, read from or written to a file.</summary>
    public partial class GH_Archive
    {
        public GH_Chunk Root { get; private set; } = new GH_Chunk("Definition");
        /// <summary>
        /// Both methods handle XML only, whatever the file extension, so a binary .gh file makes
        /// XDocument.Load throw; Grasshopper writes and reads binary for .gh and XML for .ghx.
        /// </summary>
        public bool WriteToFile(string path) { new XDocument(Root.ToXml()).Save(path); return true; }
        public bool ReadFromFile(string path) { Root = GH_Chunk.FromXml(XDocument.Load(path).Root); return true; }
    }
}
