/*
 * Passes when the boolean input is true and fails when it is false or absent, reporting "True" as
 * the expected text and the received value as the actual text. Both the input registration and the
 * assertion logic plug into base-class hooks. For the "default" icon state, the icon is read once
 * from an embedded PNG and cached in a static field shared by every instance. Other states fall
 * back to the base icon.
 */
using System;
using System.Diagnostics;
using Bedrock.Testing.Goo;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace Bedrock.Testing.Assertions
{
    /// <summary>
    /// Component that asserts a boolean value is true.
    /// </summary>
    public class AssertTrue : AssertBase
    {
        /// <summary>
        /// Stays null when the resource is missing, so the ?? in GetIcon retries the load on each
        /// later call.
        /// </summary>
        private static System.Drawing.Bitmap _defaultIcon;

        public AssertTrue()
            : base("Assert True", "ATru",
                   "Asserts that a value is true.")
        {
        }

        public override Guid ComponentGuid => new Guid("B5D10001-A1B2-4C3D-8E4F-500000000003");

        public override GH_Exposure Exposure => GH_Exposure.primary;


        protected override System.Drawing.Bitmap GetIcon(string state)
        {
            // Only the "default" state is cached here; any other state string goes to the base
            // implementation.
            if (state == "default")
                return _defaultIcon ?? (_defaultIcon = LoadEmbeddedIcon("AssertTrue"));
            return base.GetIcon(state);
        }

        private static System.Drawing.Bitmap LoadEmbeddedIcon(string name)
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            // The resource name is built from the argument, so "AssertTrue" resolves to
            // Bedrock.Assets.ComponentIcons.Testing.AssertTrue.png.
            using var stream = asm.GetManifestResourceStream("Bedrock.Assets.ComponentIcons.Testing." + name + ".png");
            return stream != null ? new System.Drawing.Bitmap(stream) : null;
        }

        protected override void RegisterAssertInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Value", "V", "Boolean value to test.", GH_ParamAccess.item);
        }

        protected override TestResult EvaluateAssertion(IGH_DataAccess DA, string testName, Stopwatch sw)
        {
            bool value = false;
            // The value is read from input 1, not 0. GetData returning false means no usable value
            // arrived, which fails rather than testing the default false.
            if (!DA.GetData(1, ref value))
                return Fail(testName, sw, "No value provided.");
            return value
                ? Pass(testName, sw, "True", "True")
                : Fail(testName, sw, "Expected true but got false.", "True", "False");
        }
    }
}
