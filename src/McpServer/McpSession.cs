using System;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Bedrock.McpServer
{
    /// <summary>
    /// Represents an SSE client connection.
    /// </summary>
    internal class McpSession : IDisposable
    {
        /// <summary>
        /// 32 hex digits with no dashes, so it fits in a query string as is.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString("N");
        /// <summary>
        /// UTC. The server's cleanup compares it against the idle timeout.
        /// </summary>
        public DateTime LastActivity { get; private set; } = DateTime.UtcNow;
        /// <summary>
        /// Serializes writes from the heartbeat loop, message replies and Dispose on the one
        /// stream, so events are never interleaved.
        /// </summary>
        private readonly object _writeLock = new object();
        private Stream _outputStream;
        /// <summary>
        /// Set by Dispose or by any failed write. Once true, every send does nothing.
        /// </summary>
        private bool _disposed;

        public McpSession(Stream outputStream)
        {
            _outputStream = outputStream;
        }

        /// <summary>
        /// Update the last activity timestamp.
        /// </summary>
        public void TouchActivity() => LastActivity = DateTime.UtcNow;

        /// <summary>
        /// Send an SSE event to this client.
        /// </summary>
        public void SendEvent(string eventType, string data)
        {
            lock (_writeLock)
            {
                if (_disposed) return;
                try
                {
                    // SendEvent("endpoint", "x") writes "event: endpoint\ndata: x\n\n", and the
                    // blank line ends the event. Data goes on a single line, so it must hold no
                    // newline.
                    var eventStr = "event: " + eventType + "\ndata: " + data + "\n\n";
                    var bytes = Encoding.UTF8.GetBytes(eventStr);
                    _outputStream.Write(bytes, 0, bytes.Length);
                    // Flush sends each event at once instead of leaving it buffered.
                    _outputStream.Flush();
                    LastActivity = DateTime.UtcNow;
                }
                catch (Exception)
                {
                    // A failed write means the client went away. Marking disposed ends the SSE
                    // loop and lets cleanup remove the session.
                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// Send a keepalive comment to prevent connection timeout.
        /// Returns false if the client has disconnected.
        /// </summary>
        public bool SendHeartbeat()
        {
            lock (_writeLock)
            {
                if (_disposed) return false;
                try
                {
                    // A line starting with a colon is an SSE comment: clients ignore it, but it
                    // keeps the connection from idling out.
                    var bytes = Encoding.UTF8.GetBytes(": heartbeat\n\n");
                    _outputStream.Write(bytes, 0, bytes.Length);
                    _outputStream.Flush();
                    LastActivity = DateTime.UtcNow;
                    return true;
                }
                catch (Exception)
                {
                    _disposed = true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Send the message endpoint info to the client.
        /// </summary>
        public void SendEndpointEvent(string messageUrl)
        {
            SendEvent("endpoint", messageUrl);
        }

        /// <summary>
        /// Send a JSON-RPC response via SSE.
        /// </summary>
        public void SendResponse(JsonRpcResponse response)
        {
            var json = JsonSerializer.Serialize(response, McpJsonOptions.Default);
            SendEvent("message", json);
        }

        public bool IsDisposed => _disposed;

        public void Dispose()
        {
            lock (_writeLock)
            {
                _disposed = true;
                // Only the reference is dropped; the HTTP handler closes the response itself.
                _outputStream = null;
            }
        }
    }
}
