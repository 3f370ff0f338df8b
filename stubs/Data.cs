// Stand-in for the host (Grasshopper): data trees and the goo types that wrap values.
using System.Collections;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Data
{
    public partial class GH_Path : IComparable<GH_Path>
    {
        public int[] Indices { get; }
        public GH_Path(params int[] indices) { Indices = indices.Length == 0 ? new[] { 0 } : (int[])indices.Clone(); }
        public int Length => Indices.Length;
        public int this[int i] => Indices[i];
        public GH_Path AppendElement(int i) => new GH_Path(Indices.Concat(new[] { i }).ToArray());
        public override string ToString() => "{" + string.Join(";", Indices) + "}";
        public override bool Equals(object obj) => obj is GH_Path p && p.Indices.SequenceEqual(Indices);
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Length, other.Length); i++)
                if (Indices[i] != other.Indices[i]) return Indices[i].CompareTo(other.Indices[i]);
            return Length.CompareTo(other.Length);
        }
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int PathCount { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
        IList get_Branch(GH_Path path);
        IList get_Branch(int index);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        void Clear();
    }

    public partial class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly SortedDictionary<GH_Path, List<T>> _branches = new SortedDictionary<GH_Path, List<T>>();
        public IList<GH_Path> Paths => _branches.Keys.ToList();
        public int PathCount => _branches.Count;
        public int DataCount => _branches.Values.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;
        public IList<List<T>> Branches => _branches.Values.ToList();
        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var list)) _branches[path] = list = new List<T>();
            return list;
        }
        public void Append(T item, GH_Path path) => EnsurePath(path).Add(item);
        public void Append(T item) => Append(item, new GH_Path(0));
        public void AppendRange(IEnumerable<T> items, GH_Path path) => EnsurePath(path).AddRange(items);
        public List<T> get_Branch(GH_Path path) => _branches.TryGetValue(path, out var l) ? l : null;
        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);
        public IList get_Branch(int index) => _branches.Values.ElementAt(index);
        public IEnumerable<T> FlatList() => _branches.Values.SelectMany(b => b);
        public IEnumerable<IGH_Goo> AllData(bool skipNulls) => FlatList().Cast<IGH_Goo>().Where(g => !skipNulls || g != null);
        public void Clear() => _branches.Clear();
        public override string ToString() => $"Tree (PathCount = {PathCount}, DataCount = {DataCount})";
    }
}

namespace Grasshopper
{
    using Grasshopper.Kernel.Data;

    public partial class DataTree<T>
    {
        private readonly SortedDictionary<GH_Path, List<T>> _branches = new SortedDictionary<GH_Path, List<T>>();
        public void Add(T item, GH_Path path) { if (!_branches.TryGetValue(path, out var l)) _branches[path] = l = new List<T>(); l.Add(item); }
        public IList<GH_Path> Paths => _branches.Keys.ToList();
        public List<T> Branch(GH_Path path) => _branches[path];
    }
}

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        IGH_Goo Duplicate();
        object ScriptVariable();
        bool CastFrom(object source);
        bool CastTo<Q>(out Q target);
    }

    public abstract partial class GH_Goo<T> : IGH_Goo
    {
        public T m_value;
        protected GH_Goo() { }
        protected GH_Goo(T value) { m_value = value; }
        public virtual T Value { get => m_value; set => m_value = value; }
        public virtual bool IsValid => m_value != null;
        /// <summary>
        /// The name is the class name with "GH_" removed, so GH_String reports "String";
        /// Grasshopper's GH_String reports "Text".
        /// </summary>
        public virtual string TypeName => GetType().Name.Replace("GH_", "");
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so when T is a reference type both goo hold the
        /// same value object; Grasshopper's geometry goo such as GH_Curve, GH_Mesh and GH_Brep
        /// duplicate their geometry instead.
        /// </summary>
        public virtual IGH_Goo Duplicate() { var g = (GH_Goo<T>)MemberwiseClone(); return g; }
        public virtual object ScriptVariable() => m_value;
        public virtual bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            if (source is T t) { m_value = t; return true; }
            try
            {
                if (source is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
                { m_value = (T)Convert.ChangeType(source, typeof(T), System.Globalization.CultureInfo.InvariantCulture); return true; }
            }
            catch (Exception) { }
            return false;
        }
        public virtual bool CastTo<Q>(out Q target)
        {
            object v = m_value;
            if (v is Q q) { target = q; return true; }
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(Q)) && !typeof(Q).IsAbstract && !typeof(Q).IsInterface)
            {
                var goo = (IGH_Goo)Activator.CreateInstance(typeof(Q));
                if (goo.CastFrom(v)) { target = (Q)goo; return true; }
            }
            try
            {
                if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(Q)))
                { target = (Q)Convert.ChangeType(v, typeof(Q), System.Globalization.CultureInfo.InvariantCulture); return true; }
            }
            catch (Exception) { }
            target = default;
            return false;
        }
        public override string ToString() => m_value == null ? "<null>" : Convert.ToString(m_value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public partial class GH_Number : GH_Goo<double> { public GH_Number() { } public GH_Number(double v) : base(v) { } }
    public partial class GH_Integer : GH_Goo<int> { public GH_Integer() { } public GH_Integer(int v) : base(v) { } }
    public partial class GH_String : GH_Goo<string> { public GH_String() { } public GH_String(string v) : base(v) { }
        public override bool CastFrom(object source) { if (source is IGH_Goo g) source = g.ScriptVariable(); if (source == null) return false; m_value = Convert.ToString(source, System.Globalization.CultureInfo.InvariantCulture); return true; } }
    public partial class GH_Boolean : GH_Goo<bool> { public GH_Boolean() { } public GH_Boolean(bool v) : base(v) { }
        public override bool CastFrom(object source) { if (source is IGH_Goo g) source = g.ScriptVariable(); if (source is string s) { if (!bool.TryParse(s, out var b)) return false; m_value = b; return true; } return base.CastFrom(source); } }
    public partial class GH_Colour : GH_Goo<Color> { public GH_Colour() { } public GH_Colour(Color v) : base(v) { } }
    public partial class GH_Point : GH_Goo<Point3d> { public GH_Point() { } public GH_Point(Point3d v) : base(v) { } }
    public partial class GH_Vector : GH_Goo<Vector3d> { public GH_Vector() { } public GH_Vector(Vector3d v) : base(v) { } }
    public partial class GH_Interval : GH_Goo<Interval> { public GH_Interval() { } public GH_Interval(Interval v) : base(v) { } }
    public partial class GH_Rectangle : GH_Goo<Rectangle3d> { public GH_Rectangle() { } public GH_Rectangle(Rectangle3d v) : base(v) { } }
    public partial class GH_Plane : GH_Goo<Plane> { public GH_Plane() { } public GH_Plane(Plane v) : base(v) { } }
    public partial class GH_Line : GH_Goo<Line> { public GH_Line() { } public GH_Line(Line v) : base(v) { } }
    public partial class GH_Mesh : GH_Goo<Mesh> { public GH_Mesh() { } public GH_Mesh(Mesh v) : base(v) { } }
    public partial class GH_Curve : GH_Goo<Curve> { public GH_Curve() { } public GH_Curve(Curve v) : base(v) { } }
    public partial class GH_Brep : GH_Goo<Brep> { public GH_Brep() { } public GH_Brep(Brep v) : base(v) { } }
    public partial class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object v) : base(v) { }
        public override bool CastFrom(object source) { m_value = source is IGH_Goo g && !(g is GH_ObjectWrapper) ? g : (source is GH_ObjectWrapper w ? w.Value : source); return true; }
        public override string TypeName => m_value == null ? "Object" : m_value.GetType().Name;
    }
}
