/*
 * Checks that starting the plugin in a shared host adds a Bedrock menu and Grasshopper library,
 * and that its MCP server answers a JSON-RPC initialize request with its protocol version and
 * server name.
 */
using Xunit;

namespace Bedrock.Tests
{
    /// <summary>
    /// xUnit gives every class in the Host collection one shared HostFixture and runs them one
    /// after another.
    /// </summary>
    [Collection("Host")]
    public class StartTests
    {
        private readonly HostFixture _host;
        public StartTests(HostFixture host) { _host = host; }

        [Fact]
        public void LoadingThePluginAddsTheBedrockMenuToTheEditor()
        {
            var items = _host.Ui(() =>
            {
                // Single fails the test if the main menu has no Bedrock entry or more than one.
                var menu = BedrockHost.Host.Editor.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Bedrock");
                return menu.DropDownItems.OfType<ToolStripMenuItem>().Select(i => i.Text).ToList();
            });
            Assert.Contains("Add Param Left", items);
            Assert.Contains("Reload Grasshopper", items);
            Assert.Contains(Grasshopper.Instances.ComponentServer.Libraries, l => l.Name == "Bedrock");
        }

        [Fact]
        public void McpServerStartedFromItsSettingAnswersInitialize()
        {
            var answer = _host.Post("{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"initialize\",\"params\":{}}");
            Assert.Contains("\"protocolVersion\":\"2024-11-05\"", answer);
            Assert.Contains("bedrock-grasshopper", answer);
        }
    }
}
