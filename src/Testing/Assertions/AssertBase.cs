/*
 * Lays out every assertion component the same way: input 0 is the test name, the subclass adds its
 * inputs, and output 0 carries a TestResult. SolveInstance times the run, reads the name and calls
 * EvaluateAssertion, which subclasses answer through Pass or Fail. It then records the status so
 * the icon property can pick the matching embedded image.
 */
using System.Diagnostics;
using System.Drawing;
using Bedrock.Testing.Goo;
using Grasshopper.Kernel;

namespace Bedrock.Testing.Assertions
{
    /// <summary>
    /// Base for assertion components: a test name input first, then the assertion's inputs; the
    /// result is the output, and the icon follows its state.
    /// </summary>
    public abstract class AssertBase : GH_Component
    {
        /// <summary>
        /// Shared by all instances and keyed by state; a missing resource is stored as null so it
        /// is not looked up again.
        /// </summary>
        private static readonly Dictionary<string, Bitmap?> _icons = new Dictionary<string, Bitmap?>();
        /// <summary>
        /// Per instance: "default" until the first solve, then the name of the last status, "Pass"
        /// or "Fail".
        /// </summary>
        private string _state = "default";

        protected AssertBase(string name, string nickname, string description)
            : base(name, nickname, description, "Bedrock", "Testing") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Test name (the nickname if none).", GH_ParamAccess.item);
            // Subclass inputs follow the name, so their indices start at 1.
            RegisterAssertInputParams(pManager);
            // Optional, so that a missing value reaches the assertion, which reports it.
            foreach (var p in Params.Input) p.Optional = true;
        }

        protected abstract void RegisterAssertInputParams(GH_InputParamManager pManager);

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Result", "R", "Test result.", GH_ParamAccess.item);
        }

        protected abstract TestResult EvaluateAssertion(IGH_DataAccess DA, string testName, Stopwatch sw);

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var sw = Stopwatch.StartNew();
            string testName = NickName;
            // If the Name input is empty, GetData leaves testName as the nickname.
            DA.GetData(0, ref testName);
            var result = EvaluateAssertion(DA, testName, sw);
            _state = result.Status.ToString();
            DA.SetData(0, result);
        }

        protected TestResult Pass(string testName, Stopwatch sw, string? expected = null, string? actual = null) =>
            Result(testName, sw, TestStatus.Pass, null, expected, actual);

        protected TestResult Fail(string testName, Stopwatch sw, string message, string? expected = null, string? actual = null) =>
            Result(testName, sw, TestStatus.Fail, message, expected, actual);

        private static TestResult Result(string testName, Stopwatch sw, TestStatus status, string? message, string? expected, string? actual)
        {
            // Stopping here makes ElapsedMs cover the time from the start of SolveInstance to the
            // Pass or Fail call.
            sw.Stop();
            return new TestResult
            {
                Name = testName, Status = status, Message = message,
                Expected = expected, Actual = actual, ElapsedMs = sw.Elapsed.TotalMilliseconds,
            };
        }

        protected override Bitmap? Icon => GetIcon(_state);

        /// <summary>The icon for a state ("default", "Pass", "Fail"): the embedded Testing.{state}.png.</summary>
        protected virtual Bitmap? GetIcon(string state)
        {
            if (!_icons.TryGetValue(state, out var icon))
            {
                // For the state "Pass" this reads Bedrock.Assets.ComponentIcons.Testing.Pass.png.
                using var stream = typeof(AssertBase).Assembly.GetManifestResourceStream("Bedrock.Assets.ComponentIcons.Testing." + state + ".png");
                _icons[state] = icon = stream != null ? new Bitmap(stream) : null;
            }
            return icon;
        }
    }
}
