/*
 * Starts one host for every test in the Host collection. Settings go to a fresh temp folder, a
 * free loopback port is found by binding port 0 and releasing it, and that port is stored as the
 * MCP server's setting before the host opens. The editor then runs on its own STA thread, and the
 * constructor blocks until the editor's Load fires.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using BedrockHost;
using Grasshopper;
using Xunit;

namespace Bedrock.Tests
{
    /// <summary>Starts the example host once (its UI thread runs the editor) with the plug-in loaded.</summary>
    public sealed class HostFixture : IDisposable
    {
        public int Port { get; }

        public HostFixture()
        {
            var settings = Path.Combine(Path.GetTempPath(), "bedrock-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GRASSHOPPER_SETTINGS", settings);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", settings);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Instances.Settings.SetValue("Bedrock.McpServer.Port", Port);

            var ready = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                Host.Open(Array.Empty<string>());
                // Attached before Application.Run, so the Load raised when the editor first shows
                // releases the waiting constructor.
                Host.Editor.Load += (s, e) => ready.Set();
                Application.Run(Host.Editor);
            });
            ui.SetApartmentState(ApartmentState.STA);
            // A background thread, so it does not keep the test process alive.
            ui.IsBackground = true;
            ui.Start();
            // If the host is not up within 60 seconds the fixture fails, and so does every test
            // that uses it.
            if (!ready.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException("The host did not start");
        }

        /// <summary>Runs code on the UI thread and returns its result.</summary>
        public T Ui<T>(Func<T> func) => (T)Host.Editor.Invoke(func);

        public void Ui(Action action) => Host.Editor.Invoke(action);

        /// <summary>Posts a JSON-RPC body to the MCP server and returns the answer.</summary>
        public string Post(string json)
        {
            using var client = new WebClient { Encoding = Encoding.UTF8 };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            return client.UploadString($"http://localhost:{Port}/", json);
        }

        /// <summary>
        /// Closes the editor on its own thread.
        /// </summary>
        public void Dispose() => Ui(() => Host.Editor.Close());
    }

    /// <summary>
    /// xUnit creates one HostFixture for all classes marked Collection("Host") and runs those
    /// classes' tests one at a time.
    /// </summary>
    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }
}
