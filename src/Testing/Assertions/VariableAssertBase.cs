using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Bedrock.Testing.Goo;
using System;

namespace Bedrock.Testing.Assertions
{
    /// <summary>
    /// Abstract base class for assertion components with variable unpacked tree inputs.
    /// </summary>
    public abstract class VariableAssertBase : AssertBase, IGH_VariableParameterComponent
    {
        protected VariableAssertBase(string name, string nickname, string description)
            : base(name, nickname, description) { }

        /// <summary>
        /// When true, a single tree input is registered initially; otherwise two.
        /// </summary>
        public virtual bool AllowSingleInput => false;

        /// <summary>
        /// Tree inputs follow the base's own input, which occupies index 0.
        /// </summary>
        protected override void RegisterAssertInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("0", "0",
                "Data tree input.",
                GH_ParamAccess.tree);

            if (!AllowSingleInput)
            {
                pManager.AddGenericParameter("1", "1",
                    "Data tree input.",
                    GH_ParamAccess.tree);
            }
        }

        /// <summary>
        /// Index 0 is the base's own input, so new inputs go after it.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index) =>
            side == GH_ParameterSide.Input && index > 0;

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Input 0 is the base's own input and stays.
            if (side != GH_ParameterSide.Input || index == 0)
                return false;

            // Must keep minimum inputs: AllowSingleInput → 2 (1 assert + 1 tree),
            // otherwise → 3 (1 assert + 2 trees).
            int minInputs = AllowSingleInput ? 2 : 3;
            // Blocks removing inputs below the minimum, so a bilateral assert always has at least
            // a pair to compare.
            return Params.Input.Count > minInputs;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            if (side != GH_ParameterSide.Input)
                throw new System.InvalidOperationException("Can only add input parameters.");
            // New inputs are tree-access generic parameters like the initial ones; their names are
            // set in VariableParameterMaintenance.
            return new Param_GenericObject
            {
                Access = GH_ParamAccess.tree
            };
        }

        public bool DestroyParameter(GH_ParameterSide side, int index) =>
            side == GH_ParameterSide.Input;

        public void VariableParameterMaintenance()
        {
            // Inputs 1..N: numbered trees to check
            for (int i = 1; i < Params.Input.Count; i++)
            {
                // Renumbers from zero after every insert or remove, so input i is shown as i - 1;
                // e.g. the third input is named "1".
                var num = (i - 1).ToString();
                Params.Input[i].Name = num;
                Params.Input[i].NickName = num;
                Params.Input[i].Description = "Data tree input.";
            }
        }
    }
}
