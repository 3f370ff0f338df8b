/*
 * Base for asserts that inspect other components rather than data. Subclasses may register leading
 * inputs, after which a last, optional tree input named "Component" is added. During evaluation,
 * components are gathered both from data flowing into that input and from the top-level owners of
 * its wire sources, and each one is passed in turn to AssertComponent. The first component that
 * fails stops the run, using ExtraInfo or a default message naming it and its position. The custom
 * attributes created here draw and link that last input specially.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Bedrock.Testing.Goo;

namespace Bedrock.Testing.Assertions
{
    /// <summary>
    /// Base for assertion components that inspect connected component(s).
    /// </summary>
    public abstract class ComponentAssertBase : AssertBase
    {
        protected ComponentAssertBase(string name, string nickname, string description)
            : base(name, nickname, description) { }

        /// <summary>
        /// Evaluates one connected component. On failure, set <see cref="ExtraInfo"/> and return false.
        /// </summary>
        protected abstract bool AssertComponent(GH_Component component);

        public override void CreateAttributes()
        {
            // Swaps in the attributes that draw the component input's custom wires and start the
            // drag-to-link interaction.
            m_attributes = new ComponentAssertAttributes(this);
        }

        /// <summary>
        /// Reset to null before each component, so a message left by a previous component is never
        /// reported for a later one.
        /// </summary>
        protected string ExtraInfo { get; set; }

        protected override void RegisterAssertInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Extra inputs are added first so that the component input is always last, which the
            // attributes and linker index by Count - 1.
            RegisterExtraInputParams(pManager);

            pManager.AddGenericParameter("Component", "C",
                "Target component(s) to inspect. Connect directly to the component under test.",
                GH_ParamAccess.tree);
            // Optional so the solver still runs with nothing connected; that case is then reported
            // as a failure below.
            Params.Input[Params.Input.Count - 1].Optional = true;
        }

        /// <summary>Extend to register leading inputs before the Component input.</summary>
        protected virtual void RegisterExtraInputParams(GH_Component.GH_InputParamManager pManager) { }

        protected override TestResult EvaluateAssertion(IGH_DataAccess DA, string testName, System.Diagnostics.Stopwatch sw)
        {
            var compInput = Params.Input.Count - 1;
            GH_Structure<IGH_Goo> tree = null;
            // The return value is ignored; a null tree just means no component arrived as data.
            DA.GetDataTree(compInput, out tree);
            var components = new List<GH_Component>();
            if (tree != null)
                foreach (var goo in tree.AllData(false))
                    if (GooHelper.UnwrapGoo(goo) is GH_Component c) components.Add(c);

            // A wire from any output counts: its top-level owner is inspected even when the data
            // carried is not a component. Owners already found as data are not added twice, though
            // duplicates within the data itself are kept.
            foreach (var src in Params.Input[compInput].Sources)
                if (src.Attributes?.GetTopLevel?.DocObject is GH_Component c && !components.Contains(c))
                    components.Add(c);

            // An empty list fails rather than passing vacuously.
            if (components.Count == 0)
                return Fail(testName, sw, "No components are connected.");

            foreach (var component in components)
            {
                ExtraInfo = null;
                if (!AssertComponent(component))
                    return Fail(testName, sw, ExtraInfo ?? $"Assertion failed for {GetDescription(component)}.");
            }
            return Pass(testName, sw);
        }

        protected static string GetDescription(GH_Component component)
        {
            var bounds = component.Attributes.Bounds;
            // F0 rounds to whole units, giving text such as "Addition @ (120, 45)".
            return $"{component.Name} @ ({bounds.Left:F0}, {bounds.Top:F0})";
        }
    }
}
