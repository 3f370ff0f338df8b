/*
 * Checks the text a component reports from its single output, given a true toggle, a false toggle
 * or no input at all. The component is emitted by its fixed GUID and solved on the live canvas
 * document.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Xunit;

namespace Bedrock.Tests
{
    [Collection("Host")]
    public class AssertTests
    {
        private readonly HostFixture _host;
        public AssertTests(HostFixture host) { _host = host; }

        [Theory]
        [InlineData(true, "ATru: Pass")]
        [InlineData(false, "ATru: Fail: Expected true but got false.")]
        [InlineData(null, "ATru: Fail: No value provided.")]
        public void AssertTrueOnTheCanvasReportsItsResult(bool? value, string expected)
        {
            // Everything runs inside the host's UI call. The document is emptied before the text
            // is returned, so the next case starts with no leftover objects.
            var result = _host.Ui(() =>
            {
                var doc = Instances.ActiveCanvas.Document;
                var assert = (GH_Component)Instances.ComponentServer.EmitObject(new Guid("B5D10001-A1B2-4C3D-8E4F-500000000003"));
                doc.AddObject(assert, false);
                // With null no toggle is added and input 1 stays unwired, which is the case
                // expected to read "No value provided".
                if (value != null)
                {
                    var toggle = new GH_BooleanToggle { Value = value.Value };
                    doc.AddObject(toggle, false);
                    assert.Params.Input[1].AddSource(toggle);
                }
                doc.NewSolution(false);
                // Single() fails the test unless the solution left exactly one item on output 0.
                var output = assert.Params.Output[0].VolatileData.AllData(true).Single().ScriptVariable().ToString();
                doc.RemoveObjects(doc.Objects.ToList(), false);
                return output;
            });
            Assert.Equal(expected, result);
        }
    }
}
