/*
 * Serves MCP over HTTP on localhost. One listener accepts requests on a background loop, and each
 * request is routed on its own thread-pool task by HTTP method and path. JSON-RPC posted to the
 * root is answered in the HTTP response itself. The older SSE transport keeps a GET open as an
 * event stream and sends the replies to POSTs on /message back through that stream, matched by a
 * session id in the shared _sessions dictionary. ProcessRequest maps each JSON-RPC method to the
 * tool, prompt or resource registry; tool calls and resource reads run on the Rhino UI thread, and
 * the request thread waits up to 30 seconds for them. A timer removes idle or broken sessions.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Threading.Timer;

namespace Bedrock.McpServer
{
    /// <summary>
    /// HTTP server implementing the MCP Streamable HTTP transport.
    /// </summary>
    internal sealed class McpHttpServer : IDisposable
    {
        /// <summary>
        /// A session with no activity for longer than this is removed by CleanupStaleSessions;
        /// heartbeats and sent events both update LastActivity.
        /// </summary>
        private static readonly TimeSpan SessionIdleTimeout = TimeSpan.FromMinutes(5);
        /// <summary>
        /// This is the gap between keepalive comments on an open SSE stream. At 30 seconds it is
        /// well under the 5 minute idle timeout, so a live stream is never old enough to be reaped.
        /// </summary>
        private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(30);
        private readonly McpToolRegistry _tools;
        private readonly McpPromptRegistry _prompts;
        private readonly McpResourceRegistry _resources;
        /// <summary>
        /// Holds open SSE sessions by id. HandleSse adds to it, HandleMessage reads it, and the
        /// cleanup timer and Stop prune it, all from different threads, which is why it is a
        /// concurrent dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<string, McpSession> _sessions = new ConcurrentDictionary<string, McpSession>();
        private readonly int _port;
        /// <summary>
        /// This is null while the server is stopped. Start uses it to guard against starting twice,
        /// and IsRunning reads its listening state.
        /// </summary>
        private HttpListener _listener;
        /// <summary>
        /// Stop cancels this to end the accept loop and every SSE heartbeat loop.
        /// </summary>
        private CancellationTokenSource _cts;
        private Timer _cleanupTimer;

        /// <summary>
        /// The constructor only stores the registries and the port; nothing listens until Start is
        /// called.
        /// </summary>
        public McpHttpServer(McpToolRegistry tools, McpPromptRegistry prompts, McpResourceRegistry resources, int port)
        {
            _tools = tools;
            _prompts = prompts;
            _resources = resources;
            _port = port;
        }

        public int Port { get { return _port; } }
        public bool IsRunning { get { return _listener?.IsListening == true; } }

        public void Start()
        {
            if (_listener != null) return;

            _cts = new CancellationTokenSource();
            _listener = new HttpListener();
            _listener.Prefixes.Add(String.Format("http://localhost:{0}/", _port));
            _listener.Start();

            // Periodic cleanup of stale SSE sessions
            _cleanupTimer = new Timer(_ => CleanupStaleSessions(), null,
                TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(60));

            // The accept loop runs on the thread pool so that Start returns at once.
            Task.Run(() => AcceptLoop(_cts.Token));
            BedrockLog.Debug("MCP server listening on http://localhost:" + _port);
        }

        /// <summary>
        /// Cancels first so that the loops see the stop. It then disposes the sessions, which ends
        /// each heartbeat loop at its next check, and then stops the listener, ignoring any error
        /// from that. Setting _listener back to null lets Start run again.
        /// </summary>
        public void Stop()
        {
            _cts?.Cancel();
            _cleanupTimer?.Dispose();
            _cleanupTimer = null;
            foreach (var session in _sessions.Values)
                session.Dispose();
            _sessions.Clear();
            try { _listener?.Stop(); } catch { }
            _listener = null;
            BedrockLog.Debug("MCP server stopped");
        }

        /// <summary>
        /// GetContextAsync does not observe the token, so the loop usually ends when Stop stops the
        /// listener and the pending wait throws ObjectDisposedException or HttpListenerException.
        /// Any other error is logged and the loop keeps accepting.
        /// </summary>
        private async Task AcceptLoop(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    var context = await _listener.GetContextAsync().ConfigureAwait(false);
                    // Each request gets its own task so that a long-lived SSE stream does not
                    // block further accepts.
                    _ = Task.Run(() => HandleRequest(context), ct);
                }
                catch (ObjectDisposedException) { break; }
                catch (HttpListenerException) { break; }
                catch (Exception ex)
                {
                    BedrockLog.Error("MCP accept error", ex);
                }
            }
        }

        /// <summary>
        /// Any exception thrown while handling becomes a logged 500. A failure to close is ignored
        /// because the connection may already be gone.
        /// </summary>
        private void HandleRequest(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;

            try
            {
                // Trailing slashes are trimmed, so '/sse/' matches '/sse' and the root becomes the
                // empty string.
                var path = request.Url?.AbsolutePath?.TrimEnd('/') ?? "";

                // Browser requests must come from a page served on this machine
                if (!IsLocalOrigin(request.Headers["Origin"]))
                {
                    // A request whose Origin header is not a loopback URL is refused before any
                    // routing, and this includes preflight requests.
                    response.StatusCode = 403;
                    response.Close();
                    return;
                }

                // A CORS preflight is answered with the CORS headers and 204 No Content, with no
                // body.
                if (request.HttpMethod == "OPTIONS")
                {
                    AddCorsHeaders(response);
                    response.StatusCode = 204;
                    response.Close();
                    return;
                }

                // Streamable HTTP: POST to the root endpoint
                if (request.HttpMethod == "POST" && (path == "" || path == "/"))
                {
                    HandleStreamablePost(context);
                    return;
                }

                // Backward compat: SSE transport
                if (request.HttpMethod == "GET" && (path == "/sse" || path == ""))
                {
                    // HandleSse holds this task for as long as the stream stays open.
                    HandleSse(context);
                    return;
                }

                // POST /message is the back channel of the SSE transport; any other method and
                // path combination falls through to 404.
                if (request.HttpMethod == "POST" && path == "/message")
                {
                    HandleMessage(context);
                    return;
                }

                response.StatusCode = 404;
                response.Close();
            }
            catch (Exception ex)
            {
                BedrockLog.Error("MCP request error", ex);
                try { response.StatusCode = 500; response.Close(); } catch { }
            }
        }

        /// <summary>
        /// Handle Streamable HTTP POST: parse JSON-RPC, respond with JSON.
        /// </summary>
        private void HandleStreamablePost(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;

            // The CORS headers are added before anything is written, because headers cannot change
            // once the body has started.
            AddCorsHeaders(response);

            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            JsonRpcRequest rpcRequest;
            try
            {
                // Malformed JSON throws here and is answered with a JSON-RPC -32700 parse error
                // that carries no id.
                rpcRequest = JsonSerializer.Deserialize<JsonRpcRequest>(body, McpJsonOptions.Default)!;
            }
            catch
            {
                WriteJsonResponse(response, new JsonRpcResponse
                {
                    Error = new JsonRpcError { Code = -32700, Message = "Parse error" }
                });
                return;
            }

            // Notifications (no id) don't get a direct response
            if (rpcRequest.Id == null || rpcRequest.Id.Value.ValueKind == JsonValueKind.Undefined)
            {
                // The notification is still processed for its side effects, but its result is
                // discarded and the client gets 202 Accepted with no body.
                ProcessRequest(rpcRequest);
                response.StatusCode = 202;
                response.Close();
                return;
            }

            var rpcResponse = ProcessRequest(rpcRequest);
            WriteJsonResponse(response, rpcResponse);
        }

        private static bool IsLocalOrigin(string origin)
        {
            if (string.IsNullOrEmpty(origin))
                return true;
            return Uri.TryCreate(origin, UriKind.Absolute, out var uri) && uri.IsLoopback;
        }

        /// <summary>
        /// Exposes Mcp-Session-Id so that browser scripts can read that header from responses.
        /// </summary>
        private static void AddCorsHeaders(HttpListenerResponse response)
        {
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            response.Headers.Add("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
            response.Headers.Add("Access-Control-Allow-Headers", "Content-Type, Accept, Mcp-Session-Id");
            response.Headers.Add("Access-Control-Expose-Headers", "Mcp-Session-Id");
        }

        /// <summary>
        /// Registers a session, sends the endpoint event, then sleeps and sends heartbeats until
        /// Stop cancels the token or the session is disposed. A session is disposed when a write
        /// fails, when cleanup removes it, or when Stop runs. Whatever ends the loop, the finally
        /// block unregisters the session, disposes it and closes the response.
        /// </summary>
        private void HandleSse(HttpListenerContext context)
        {
            var response = context.Response;
            response.ContentType = "text/event-stream";
            response.Headers.Add("Cache-Control", "no-cache");
            response.Headers.Add("Connection", "keep-alive");
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            // Chunked transfer lets events go out without a known content length.
            response.SendChunked = true;

            var session = new McpSession(response.OutputStream);
            // The session is registered before the endpoint event goes out, so a client that POSTs
            // immediately still finds it.
            _sessions[session.Id] = session;
            BedrockLog.Debug("MCP client connected: " + session.Id);

            // Send endpoint event telling client where to POST
            var messageUrl = String.Format("http://localhost:{0}/message?sessionId={1}", _port, session.Id);
            session.SendEndpointEvent(messageUrl);

            // Keep connection alive, sending periodic heartbeats
            var ct = _cts.Token;
            try
            {
                while (!ct.IsCancellationRequested && !session.IsDisposed)
                {
                    // Thread.Sleep ignores the token, so after Stop the loop can take up to one
                    // interval to notice.
                    Thread.Sleep(HeartbeatInterval);
                    if (!session.IsDisposed)
                        session.SendHeartbeat();
                }
            }
            catch (OperationCanceledException) { }
            finally
            {
                // TryRemove tolerates the session having already been removed by the cleanup timer
                // or by Stop.
                _sessions.TryRemove(session.Id, out _);
                session.Dispose();
                try { response.Close(); } catch { }
                BedrockLog.Debug("MCP client disconnected: " + session.Id);
            }
        }

        /// <summary>
        /// Parses and processes the posted request here. The reply goes out on the matching SSE
        /// stream and the POST itself gets 202. If the session id is missing or unknown, or its
        /// stream has died, the reply is written straight into the POST response instead.
        /// </summary>
        private void HandleMessage(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;

            response.Headers.Add("Access-Control-Allow-Origin", "*");
            response.Headers.Add("Access-Control-Allow-Methods", "POST, OPTIONS");
            response.Headers.Add("Access-Control-Allow-Headers", "Content-Type");

            if (request.HttpMethod == "OPTIONS")
            {
                response.StatusCode = 204;
                response.Close();
                return;
            }

            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            // Find session by query param
            string sessionId = request.QueryString["sessionId"];
            McpSession session = null;
            if (sessionId != null)
            {
                _sessions.TryGetValue(sessionId, out session);
                // A POST counts as activity and keeps the session clear of idle cleanup.
                session?.TouchActivity();
            }

            JsonRpcRequest rpcRequest;
            try
            {
                rpcRequest = JsonSerializer.Deserialize<JsonRpcRequest>(body, McpJsonOptions.Default)!;
            }
            catch
            {
                WriteJsonResponse(response, new JsonRpcResponse
                {
                    Error = new JsonRpcError { Code = -32700, Message = "Parse error" }
                });
                return;
            }

            // Requests without an id are not treated specially on this endpoint; their result is
            // sent like any other reply.
            var rpcResponse = ProcessRequest(rpcRequest);

            // The response goes back through the SSE stream
            if (session != null && !session.IsDisposed)
            {
                session.SendResponse(rpcResponse);
                response.StatusCode = 202;
                response.Close();
            }
            else
            {
                // No session — respond directly
                WriteJsonResponse(response, rpcResponse);
            }
        }

        /// <summary>
        /// Maps a JSON-RPC method name to its handler and returns a response that carries the
        /// request's id in every case, with -32601 for an unknown method. The list methods and ping
        /// answer directly, while tools/call, prompts/get and resources/read parse their params
        /// first.
        /// </summary>
        private JsonRpcResponse ProcessRequest(JsonRpcRequest request)
        {
            switch (request.Method)
            {
                case "initialize":
                    return HandleInitialize(request);

                case "notifications/initialized":
                    // Client acknowledgment — no response needed for notifications
                    return new JsonRpcResponse { Id = request.Id, Result = new { } };

                case "tools/list":
                    return new JsonRpcResponse { Id = request.Id, Result = _tools.ListTools() };

                case "tools/call":
                    return HandleToolCall(request);

                case "prompts/list":
                    return new JsonRpcResponse { Id = request.Id, Result = _prompts.ListPrompts() };

                case "prompts/get":
                    return HandlePromptGet(request);

                case "resources/list":
                    return new JsonRpcResponse { Id = request.Id, Result = _resources.ListResources() };

                case "resources/templates/list":
                    return new JsonRpcResponse { Id = request.Id, Result = _resources.ListResourceTemplates() };

                case "resources/read":
                    return HandleResourceRead(request);

                case "ping":
                    return new JsonRpcResponse { Id = request.Id, Result = new { } };

                default:
                    return new JsonRpcResponse
                    {
                        Id = request.Id,
                        Error = new JsonRpcError { Code = -32601, Message = "Method not found: " + request.Method }
                    };
            }
        }

        /// <summary>
        /// Reports the assembly version as the server version, or 0.1.0 when the assembly has none.
        /// The request's params are not read.
        /// </summary>
        private JsonRpcResponse HandleInitialize(JsonRpcRequest request)
        {
            var result = new McpInitializeResult
            {
                ServerInfo = new McpServerInfo
                {
                    Name = "bedrock-grasshopper",
                    Version = typeof(McpHttpServer).Assembly.GetName().Version?.ToString() ?? "0.1.0",
                },
            };

            return new JsonRpcResponse { Id = request.Id, Result = result };
        }

        /// <summary>
        /// Runs on the request thread, not the UI thread. It returns -32602 in three cases: params
        /// that fail to deserialize, a missing name, or a name the registry does not know, which
        /// shows up as a null from GetPrompt. Absent params give null and so report a missing name.
        /// </summary>
        private JsonRpcResponse HandlePromptGet(JsonRpcRequest request)
        {
            McpPromptGetParams getParams;
            try
            {
                getParams = request.Params.HasValue
                    ? JsonSerializer.Deserialize<McpPromptGetParams>(request.Params.Value, McpJsonOptions.Default)
                    : null;
            }
            catch
            {
                return new JsonRpcResponse
                {
                    Id = request.Id,
                    Error = new JsonRpcError { Code = -32602, Message = "Invalid prompt get params" }
                };
            }

            if (getParams?.Name == null)
            {
                return new JsonRpcResponse
                {
                    Id = request.Id,
                    Error = new JsonRpcError { Code = -32602, Message = "Missing prompt name" }
                };
            }

            var result = _prompts.GetPrompt(getParams.Name, getParams.Arguments);
            if (result == null)
            {
                return new JsonRpcResponse
                {
                    Id = request.Id,
                    Error = new JsonRpcError { Code = -32602, Message = "Unknown prompt: " + getParams.Name }
                };
            }

            return new JsonRpcResponse { Id = request.Id, Result = result };
        }

        /// <summary>
        /// Checks params the same way as HandlePromptGet, but the read itself runs on the Rhino UI
        /// thread while this thread blocks for up to 30 seconds. A timeout or a thrown exception
        /// becomes -32603, and a null result, meaning no resource or template matched, becomes
        /// -32602.
        /// </summary>
        private JsonRpcResponse HandleResourceRead(JsonRpcRequest request)
        {
            McpResourceReadParams resourceParams;
            try
            {
                resourceParams = request.Params.HasValue
                    ? JsonSerializer.Deserialize<McpResourceReadParams>(request.Params.Value, McpJsonOptions.Default)
                    : null;
            }
            catch
            {
                return new JsonRpcResponse
                {
                    Id = request.Id,
                    Error = new JsonRpcError { Code = -32602, Message = "Invalid resource read params" }
                };
            }

            if (resourceParams?.Uri == null)
            {
                return new JsonRpcResponse
                {
                    Id = request.Id,
                    Error = new JsonRpcError { Code = -32602, Message = "Missing resource URI" }
                };
            }

            McpResourceReadResult result = null;
            Exception error = null;
            // The event is set in the finally block, so the waiting thread wakes whether the read
            // succeeded or threw.
            var done = new ManualResetEventSlim(false);

            Rhino.RhinoApp.InvokeOnUiThread((Action)(() =>
            {
                try
                {
                    result = _resources.ReadResource(resourceParams.Uri);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    done.Set();
                }
            }));

            // On timeout the queued UI-thread work is not cancelled; it may still run later, and
            // its result is dropped.
            if (!done.Wait(TimeSpan.FromSeconds(30)))
            {
                return new JsonRpcResponse
                {
                    Id = request.Id,
                    Error = new JsonRpcError { Code = -32603, Message = "Resource read timed out" }
                };
            }

            if (error != null)
            {
                return new JsonRpcResponse
                {
                    Id = request.Id,
                    Error = new JsonRpcError { Code = -32603, Message = "Resource error: " + error.Message }
                };
            }

            if (result == null)
            {
                return new JsonRpcResponse
                {
                    Id = request.Id,
                    Error = new JsonRpcError { Code = -32602, Message = "Unknown resource: " + resourceParams.Uri }
                };
            }

            return new JsonRpcResponse { Id = request.Id, Result = result };
        }

        /// <summary>
        /// Uses the same parse-then-UI-thread pattern as HandleResourceRead. The difference is that
        /// a timeout or an exception is returned as a normal JSON-RPC result whose tool result has
        /// IsError set, so the client sees it as tool output rather than a protocol error. Bad or
        /// missing params still give -32602.
        /// </summary>
        private JsonRpcResponse HandleToolCall(JsonRpcRequest request)
        {
            McpToolCallParams callParams;
            try
            {
                callParams = request.Params.HasValue
                    ? JsonSerializer.Deserialize<McpToolCallParams>(request.Params.Value, McpJsonOptions.Default)
                    : null;
            }
            catch
            {
                return new JsonRpcResponse
                {
                    Id = request.Id,
                    Error = new JsonRpcError { Code = -32602, Message = "Invalid tool call params" }
                };
            }

            if (callParams?.Name == null)
            {
                return new JsonRpcResponse
                {
                    Id = request.Id,
                    Error = new JsonRpcError { Code = -32602, Message = "Missing tool name" }
                };
            }

            McpToolCallResult toolResult = null;
            Exception toolError = null;
            var done = new ManualResetEventSlim(false);

            Rhino.RhinoApp.InvokeOnUiThread((Action)(() =>
            {
                try
                {
                    toolResult = _tools.CallTool(callParams.Name, callParams.Arguments);
                }
                catch (Exception ex)
                {
                    toolError = ex;
                }
                finally
                {
                    done.Set();
                }
            }));

            if (!done.Wait(TimeSpan.FromSeconds(30)))
            {
                return new JsonRpcResponse
                {
                    Id = request.Id,
                    Result = new McpToolCallResult
                    {
                        IsError = true,
                        Content = { new McpContent { Text = "Tool execution timed out" } }
                    }
                };
            }

            if (toolError != null)
            {
                return new JsonRpcResponse
                {
                    Id = request.Id,
                    Result = new McpToolCallResult
                    {
                        IsError = true,
                        Content = { new McpContent { Text = "Tool error: " + toolError.Message } }
                    }
                };
            }

            return new JsonRpcResponse { Id = request.Id, Result = toolResult };
        }

        // ── Session cleanup ────────────────────────────────────────────────

        private void CleanupStaleSessions()
        {
            var now = DateTime.UtcNow;
            int removed = 0;
            foreach (var kvp in _sessions)
            {
                var session = kvp.Value;
                if (session.IsDisposed || (now - session.LastActivity) > SessionIdleTimeout)
                {
                    // TryRemove guards against HandleSse's finally block or Stop having removed
                    // the session first, so this method counts and disposes each session at most
                    // once.
                    if (_sessions.TryRemove(kvp.Key, out _))
                    {
                        session.Dispose();
                        removed++;
                    }
                }
            }
            if (removed > 0)
                BedrockLog.Debug("MCP session cleanup: removed " + removed + " stale session(s), " + _sessions.Count + " active");
        }

        // ── Response helpers ───────────────────────────────────────────────

        private static void WriteJsonResponse(HttpListenerResponse response, JsonRpcResponse rpcResponse)
        {
            response.ContentType = "application/json";
            response.StatusCode = 200;

            var json = JsonSerializer.Serialize(rpcResponse, McpJsonOptions.Default);
            var bytes = Encoding.UTF8.GetBytes(json);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>
        /// Stop runs first, so the token is cancelled before its source is disposed.
        /// </summary>
        public void Dispose()
        {
            Stop();
            _cts?.Dispose();
        }
    }
}
