// Stand-in for the host (Grasshopper): the host components that the MCP tools place, set and read
// (Construct Point, the C# and Python script components).
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Components
{
    /// <summary>Construct Point: makes a point from its X, Y and Z numbers (each 0 by default).</summary>
    public partial class ConstructPointComponent : GH_Component
    {
        public ConstructPointComponent() : base("Construct Point", "Pt", "Construct a point from {xyz} coordinates.", "Vector", "Point") { }
        public override Guid ComponentGuid => new Guid("a7d2b1c0-0004-4e5f-9a10-000000000001");
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("X coordinate", "X", "{x} coordinate", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Y coordinate", "Y", "{y} coordinate", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Z coordinate", "Z", "{z} coordinate", GH_ParamAccess.item, 0.0);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddPointParameter("Point", "Pt", "Point coordinate", GH_ParamAccess.item);
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double x = 0, y = 0, z = 0;
            DA.GetData(0, ref x); DA.GetData(1, ref y); DA.GetData(2, ref z);
            DA.SetData(0, new Point3d(x, y, z));
        }
    }

    /// <summary>A script component: keeps its code and its (variable) params; the script engine is the
    /// host's, so the code is not run here.</summary>
    public abstract partial class GH_ScriptComponentBase : GH_Component, IGH_VariableParameterComponent
    {
        protected GH_ScriptComponentBase(string name, string nickname) : base(name, nickname, "A script component", "Maths", "Script") { }
        public string Code { get; set; } = "";
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(CreateParameter(GH_ParameterSide.Input, 0), "x", "x", "Script input x", GH_ParamAccess.item);
            pManager.AddParameter(CreateParameter(GH_ParameterSide.Input, 1), "y", "y", "Script input y", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(CreateParameter(GH_ParameterSide.Output, 0), "out", "out", "The execution information, as output and error streams", GH_ParamAccess.item);
            pManager.AddParameter(CreateParameter(GH_ParameterSide.Output, 1), "a", "a", "Script output a", GH_ParamAccess.item);
        }
        /// <summary>
        /// An empty body: the outputs get no data and the script in Code never runs. Grasshopper
        /// runs a script component's code through its script engine on each solution.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA) { }
        public bool CanInsertParameter(GH_ParameterSide side, int index) => true;
        public bool CanRemoveParameter(GH_ParameterSide side, int index) => true;
        public IGH_Param CreateParameter(GH_ParameterSide side, int index) => new ScriptVariableParam { Optional = true };
        public bool DestroyParameter(GH_ParameterSide side, int index) => true;
        public void VariableParameterMaintenance() { }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetString("Code", Code);
            return true;
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);
            if (reader.ItemExists("Code")) Code = reader.GetString("Code");
            return true;
        }
    }

    public partial class CSharpScriptComponent : GH_ScriptComponentBase
    {
        public CSharpScriptComponent() : base("C# Script", "C#") { }
        public override Guid ComponentGuid => new Guid("975e0a2a-6c2f-4f12-8f0a-fa0d88dc2b13");
    }

    public partial class PythonScriptComponent : GH_ScriptComponentBase
    {
        public PythonScriptComponent() : base("Python 3 Script", "Python") { }
        public override Guid ComponentGuid => new Guid("719467e6-7cf5-4848-99b0-c5dd57e5442c");
    }

    /// <summary>A script component's variable: generic data whose type hint names the type the script sees.</summary>
    public partial class ScriptVariableParam : Param_GenericObject
    {
        internal ScriptVariableParam() { }
        public ScriptTypeHints TypeHints { get; } = new ScriptTypeHints();
        public override string TypeName => TypeHints.Selected ?? base.TypeName;
    }

    public partial class ScriptTypeHints
    {
        public string Selected { get; private set; }
        public void Select(string name) => Selected = name;
    }
}
