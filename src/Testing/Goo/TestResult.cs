/*
 * Holds one assertion's outcome.
 */
namespace Bedrock.Testing.Goo
{
    /// <summary>The result an assert component outputs.</summary>
    public class TestResult
    {
        public string Name { get; set; } = "";
        public TestStatus Status { get; set; }
        public string? Message { get; set; }
        public string? Expected { get; set; }
        public string? Actual { get; set; }
        public double ElapsedMs { get; set; }

        /// <summary>
        /// With Name "Sum", Status Fail and Message "off by 1" this gives "Sum: Fail: off by 1";
        /// without a message it gives "Sum: Fail".
        /// </summary>
        public override string ToString() => Message == null ? $"{Name}: {Status}" : $"{Name}: {Status}: {Message}";
    }
}
