// Stand-in for the host (Grasshopper): the standard parameter types.
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
    public partial class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        public Param_GenericObject() : base("Data", "Data", "Contains a collection of generic data", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-000000000001");
        protected override void CollectPersistentData() { base.CollectPersistentData(); }
    }
    public partial class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-000000000002");
    }
    public partial class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-000000000003");
    }
    public partial class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-000000000004");
    }
    public partial class Param_String : GH_PersistentParam<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-000000000005");
    }
    public partial class Param_Colour : GH_PersistentParam<GH_Colour>
    {
        public Param_Colour() : base("Colour", "Col", "Contains a collection of colours", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-000000000006");
    }
    public partial class Param_Point : GH_PersistentParam<GH_Point>
    {
        public Param_Point() : base("Point", "Pt", "Contains a collection of three-dimensional points", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-000000000007");
    }
    public partial class Param_Vector : GH_PersistentParam<GH_Vector>
    {
        public Param_Vector() : base("Vector", "Vec", "Contains a collection of three-dimensional vectors", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-000000000008");
    }
    public partial class Param_Interval : GH_PersistentParam<GH_Interval>
    {
        public Param_Interval() : base("Domain", "Dom", "Contains a collection of numeric domains", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-000000000009");
    }
    public partial class Param_Rectangle : GH_PersistentParam<GH_Rectangle>
    {
        public Param_Rectangle() : base("Rectangle", "Rec", "Contains a collection of rectangles", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-00000000000a");
    }
    public partial class Param_Mesh : GH_PersistentParam<GH_Mesh>
    {
        public Param_Mesh() : base("Mesh", "Mesh", "Contains a collection of polygon meshes", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-00000000000b");
    }
    public partial class Param_Plane : GH_PersistentParam<GH_Plane>
    {
        public Param_Plane() : base("Plane", "Pln", "Contains a collection of planes", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-00000000000c");
    }
    public partial class Param_Line : GH_PersistentParam<GH_Line>
    {
        public Param_Line() : base("Line", "Ln", "Contains a collection of line segments", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-00000000000d");
    }
    public partial class Param_Curve : GH_PersistentParam<GH_Curve>
    {
        public Param_Curve() : base("Curve", "Crv", "Contains a collection of generic curves", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-00000000000e");
    }
    public partial class Param_Brep : GH_PersistentParam<GH_Brep>
    {
        public Param_Brep() : base("Brep", "Brep", "Contains a collection of Breps", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0001-4e5f-9a10-00000000000f");
    }
}
