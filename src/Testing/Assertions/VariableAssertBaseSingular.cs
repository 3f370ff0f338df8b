/*
 * Runs one tree at a time through a per-tree check. In All mode, the first failing tree fails the
 * assert. In Any mode, the first passing tree passes it. A tree that cannot be read fails
 * immediately in either mode. Subclasses can read the zero-based tree number from CurrentIndex
 * while their check runs.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Bedrock.Testing.Goo;
using System.Diagnostics;

namespace Bedrock.Testing.Assertions
{
    /// <summary>
    /// Variable assert that evaluates each tree individually.
    /// </summary>
    public abstract class VariableAssertBaseSingular : VariableAssertBase
    {
        /// <summary>
        /// Whether all or any inputs must pass.
        /// </summary>
        protected enum AssertMode { All, Any }

        /// <summary>
        /// -1 until evaluation starts; then input i maps to i - 1, so input 1 is tree 0.
        /// </summary>
        protected int CurrentIndex { get; private set; } = -1;
        protected string ExtraInfo { get; set; }

        protected VariableAssertBaseSingular(string name, string nickname, string description)
            : base(name, nickname, description) { }

        protected abstract AssertMode Mode { get; }
        protected abstract bool AssertOneTree(GH_Structure<IGH_Goo> tree);

        /// <summary>
        /// Sealed to true so every subclass starts with one tree input and may add more.
        /// </summary>
        public sealed override bool AllowSingleInput => true;

        protected sealed override TestResult EvaluateAssertion(IGH_DataAccess DA, string testName, Stopwatch sw)
        {
            for (int i = 1; i < Params.Input.Count; i++)
            {
                CurrentIndex = i - 1;
                GH_Structure<IGH_Goo> tree = null;
                if (!DA.GetDataTree(i, out tree))
                    return Fail(testName, sw, $"Cannot get data tree at input {CurrentIndex}.");

                // Cleared per tree so each failure message comes only from the tree just checked.
                ExtraInfo = null;
                bool currentRet = AssertOneTree(tree);

                // Any mode returns at the first true; All mode returns at the first false; other
                // outcomes keep looping.
                if (currentRet && Mode == AssertMode.Any)
                {
                    return Pass(testName, sw);
                }
                else if (!currentRet && Mode == AssertMode.All)
                {
                    return Fail(testName, sw, ExtraInfo ?? "Assertion failed.");
                }
            }

            // Reaching here means every tree passed in All mode or none did in Any mode. With no
            // tree inputs at all, All passes while Any fails with the default message.
            return Mode == AssertMode.All
                ? Pass(testName, sw)
                : Fail(testName, sw, ExtraInfo ?? "No input satisfied the assertion.");
        }
    }
}
