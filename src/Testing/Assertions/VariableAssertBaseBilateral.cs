using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Bedrock.Testing.Goo;
using System.Diagnostics;

namespace Bedrock.Testing.Assertions
{
    /// <summary>
    /// Variable assert that evaluates relationships between adjacent tree pairs.
    /// </summary>
    public abstract class VariableAssertBaseBilateral : VariableAssertBase
    {
        protected int CurrentIndexA { get; private set; } = -1;
        protected int CurrentIndexB { get; private set; } = -1;

        protected VariableAssertBaseBilateral(string name, string nickname, string description)
            : base(name, nickname, description) { }

        /// <summary>
        /// Asserts a relationship between two adjacent data trees.
        /// On failure, set <see cref="ExtraInfo"/> with a description.
        /// </summary>
        protected abstract bool AssertRelationship(GH_Structure<IGH_Goo> treeA, GH_Structure<IGH_Goo> treeB);

        public sealed override bool AllowSingleInput => false;
        protected string ExtraInfo { get; set; }

        /// <summary>
        /// Whether to clone every tree before evaluation. Override to true when the
        /// assertion mutates trees in place.
        /// </summary>
        protected virtual bool CloneBeforeAssert => false;

        protected override TestResult EvaluateAssertion(IGH_DataAccess DA, string testName, Stopwatch sw)
        {
            var treeCount = Params.Input.Count - 1;
            // Guards the pairwise loop, which needs two trees for any comparison.
            if (treeCount < 2)
                throw new System.InvalidOperationException("At least two tree inputs are required.");

            var trees = new GH_Structure<IGH_Goo>[treeCount];
            for (int i = 0; i < treeCount; i++)
            {
                // Set during fetching so a derived class can tell which tree is being read.
                CurrentIndexA = i;
                GH_Structure<IGH_Goo> tree = null;
                if (!DA.GetDataTree(i + 1, out tree))
                    return Fail(testName, sw, $"Cannot get data tree at input {i}.");
                // Cloning is opt-in; without it an assertion that edits a tree changes the data
                // shared with upstream components.
                trees[i] = CloneBeforeAssert ? tree.Duplicate() : tree;
            }

            // Compares only neighbours: three trees give pairs (0,1) and (1,2), never (0,2).
            for (int i = 0; i < treeCount - 1; i++)
            {
                CurrentIndexA = i;
                CurrentIndexB = i + 1;
                // Cleared per pair so a failure reports only the message from the pair that
                // failed.
                ExtraInfo = null;
                if (!AssertRelationship(trees[i], trees[i + 1]))
                    return Fail(testName, sw, ExtraInfo ?? "Assertion failed.");
            }

            return Pass(testName, sw);
        }
    }
}
