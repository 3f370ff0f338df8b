/*
 * Drives the plug-in's MCP server over HTTP and checks both the JSON-RPC answers and the
 * Grasshopper document they change. Rpc wraps a method and its params in a JSON-RPC 2.0 request,
 * Call goes through tools/call and pulls out the tool's text, and Ids collects instance GUIDs from
 * that text. Obj then looks those up in the canvas document on the UI thread. All tests share one
 * host and its current document, so objects placed by earlier tests stay on the canvas, and tests
 * look up only the ids they get back.
 */
using System.Net;
using System.Text.RegularExpressions;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Xunit;

namespace Bedrock.Tests
{
    /// <summary>The MCP server's jobs (D1–D21): each request goes over HTTP to the server the host started.</summary>
    [Collection("Host")]
    public class McpTests
    {
        /// <summary>
        /// The type id that the catalog, search and placement answers are expected to report for
        /// Construct Point.
        /// </summary>
        private const string ConstructPoint = "a7d2b1c0-0004-4e5f-9a10-000000000001";
        private readonly HostFixture _host;
        public McpTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Every request uses id 1; p is inserted as raw text, so it must already be a JSON object.
        /// </summary>
        private string Rpc(string method, string p = "{}") => _host.Post($"{{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"{method}\",\"params\":{p}}}");

        /// <summary>Calls a tool and returns the text of its answer (with the escapes of both JSON layers undone).</summary>
        private string Call(string tool, string args = "{}")
        {
            var answer = Rpc("tools/call", $"{{\"name\":\"{tool}\",\"arguments\":{args}}}");
            // The regex takes the first "text" string in the answer, allowing escaped characters
            // inside it.
            return Regex.Unescape(Regex.Unescape(Regex.Match(answer, "\"text\":\"((?:[^\"\\\\]|\\\\.)*)\"").Groups[1].Value));
        }

        /// <summary>
        /// Only 36-character lowercase hex GUIDs directly after the key match, returned in the
        /// order they appear.
        /// </summary>
        private static List<string> Ids(string text, string key = "componentId") =>
            Regex.Matches(text, $"\"{key}\":\"([0-9a-f-]{{36}})\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();

        /// <summary>Places components by name through edit_graph and returns their instance ids.</summary>
        private List<string> Add(params string[] names) =>
            Ids(Call("edit_graph", "{\"components\":[" + string.Join(",", names.Select(n => $"{{\"name\":\"{n}\"}}")) + "]}"));

        private static GH_Document Doc => Instances.ActiveCanvas.Document;
        /// <summary>
        /// FindObject searches top-level objects; as T gives null when the id is missing or the
        /// object has another type, which the deletion and undo tests assert.
        /// </summary>
        private T Obj<T>(string id) where T : class => _host.Ui(() => Doc.FindObject(new Guid(id), true) as T);
        /// <summary>
        /// fromParam and toParam may be an index or a name, and both are written as JSON strings,
        /// e.g. "0" or "X".
        /// </summary>
        private static string Wire(string from, object fromParam, string to, object toParam) =>
            $"{{\"connections\":[{{\"fromComponentId\":\"{from}\",\"fromParam\":\"{fromParam}\",\"toComponentId\":\"{to}\",\"toParam\":\"{toParam}\"}}]}}";

        [Fact]
        public void D1_PingNotificationsAndTheSsePairAnswer()
        {
            // ping answers with an empty result; a notification carries no id, so the server
            // answers with an empty body.
            Assert.Contains("\"result\":{}", Rpc("ping"));
            Assert.Equal("", _host.Post("{\"jsonrpc\":\"2.0\",\"method\":\"notifications/initialized\"}"));

            // The SSE stream's first data event names a session endpoint; a request posted there
            // gets an empty HTTP body, and its answer, with id 7, arrives as the next data event.
            // ReadWriteTimeout keeps the reads from waiting without end.
            var sse = (HttpWebRequest)WebRequest.Create($"http://localhost:{_host.Port}/sse");
            sse.ReadWriteTimeout = 10000;
            using var response = sse.GetResponse();
            using var reader = new StreamReader(response.GetResponseStream());
            // Skips event and blank lines, and returns null if the stream ends before any data
            // line.
            string Next() { string l; while ((l = reader.ReadLine()) != null) if (l.StartsWith("data: ")) return l.Substring(6); return null; }
            var endpoint = Next();
            Assert.StartsWith($"http://localhost:{_host.Port}/message?sessionId=", endpoint);
            using var client = new WebClient();
            Assert.Equal("", client.UploadString(endpoint, "{\"jsonrpc\":\"2.0\",\"id\":7,\"method\":\"ping\"}"));
            Assert.Equal("{\"jsonrpc\":\"2.0\",\"id\":7,\"result\":{}}", Next());
        }

        [Fact]
        public void D2_ToolsListNamesAll17ToolsWithTheNamesTheyRead()
        {
            var answer = Rpc("tools/list");
            // Each tool declares one inputSchema, so this count is the number of tools.
            Assert.Equal(17, Regex.Matches(answer, "\"inputSchema\"").Count);
            foreach (var t in new[] { "get_canvas_state", "edit_graph", "set_values", "create_script", "edit_cluster", "undo_redo", "layout_graph" })
                Assert.Contains($"\"name\":\"{t}\"", answer);
            Assert.DoesNotContain("componentGuid?", answer);
            // The answer may escape apostrophes; Unescape undoes those escapes so the quoted words
            // can match.
            Assert.Contains("\u0027runtime\u0027, \u0027dataAccess\u0027", Regex.Unescape(answer));
        }

        [Fact]
        public void D3_PromptsListAndGetTheThreePrompts()
        {
            var list = Rpc("prompts/list");
            foreach (var p in new[] { "grasshopper-basics", "build-definition", "common-patterns" }) Assert.Contains($"\"name\":\"{p}\"", list);
            // Unescaped so the prompt text can be searched for quotes and backticks directly.
            var build = Regex.Unescape(Rpc("prompts/get", "{\"name\":\"build-definition\"}"));
            Assert.Contains("\"role\":\"user\"", build);
            Assert.Contains("\"fromComponentId\"", build);
            Assert.DoesNotContain("`set_value`", build);
            // -32602 is JSON-RPC's invalid-params code, given here for an unknown prompt name.
            Assert.Contains("\"code\":-32602", Rpc("prompts/get", "{\"name\":\"nope\"}"));
        }

        [Fact]
        public void D4_ResourcesListTemplatesAndReadTheCatalog()
        {
            Assert.Contains("grasshopper://component-catalog", Rpc("resources/list"));
            Assert.Contains("grasshopper://component-catalog/{category}", Rpc("resources/templates/list"));
            var all = Regex.Unescape(Rpc("resources/read", "{\"uri\":\"grasshopper://component-catalog\"}"));
            Assert.Contains("\"name\":\"Construct Point\"", all);
            // The vector category holds Construct Point's GUID but not Number Slider.
            var vector = Regex.Unescape(Rpc("resources/read", "{\"uri\":\"grasshopper://component-catalog/vector\"}"));
            Assert.Contains($"\"guid\":\"{ConstructPoint}\"", vector);
            Assert.DoesNotContain("Number Slider", vector);
            // An unknown URI is also an invalid-params error.
            Assert.Contains("\"code\":-32602", Rpc("resources/read", "{\"uri\":\"grasshopper://nothing\"}"));
        }

        [Fact]
        public void D5_GetDocumentInfoCountsTheObjects()
        {
            Add("Panel");
            var info = Call("get_document_info");
            // The expected count is read from the live document on the UI thread, so it includes
            // objects left by other tests.
            Assert.Contains($"\"objectCount\":{_host.Ui(() => Doc.ObjectCount)}", info);
            Assert.Contains("\"units\":\"Millimeters\"", info);
        }

        [Fact]
        public void D6_GetCanvasStateListsComponentsParamsAndWires()
        {
            var ids = Add("Number Slider", "Construct Point");
            Call("connect_parameters", Wire(ids[0], 0, ids[1], "X"));
            var state = Call("get_canvas_state", $"{{\"detail\":\"full\",\"componentIds\":[\"{ids[0]}\",\"{ids[1]}\"]}}");
            Assert.Contains($"\"componentGuid\":\"{ConstructPoint}\"", state);
            Assert.Contains("\"componentGuid\":\"a7d2b1c0-0002-4e5f-9a10-000000000001\"", state);
            // The wire's target is reported with the input's full name, X coordinate, though it
            // was made with the short name X.
            Assert.Contains($"\"to\":{{\"component\":\"{ids[1]}\",\"param\":\"X coordinate\"", state);
        }

        [Fact]
        public void D7_GetSelectedComponentsReportsTheSelection()
        {
            var id = Add("Construct Point")[0];
            // The selection is changed on the UI thread and cleared afterwards, so later tests
            // start with nothing selected.
            _host.Ui(() => { Doc.DeselectAll(); Doc.FindObject(new Guid(id), true).Attributes.Selected = true; });
            var selected = Call("get_selected_components");
            Assert.Equal(new[] { id }, Ids(selected, "instanceGuid"));
            Assert.Contains("\"name\":\"X coordinate\"", selected);
            _host.Ui(() => Doc.DeselectAll());
        }

        [Fact]
        public void D8_ValidateGraphReportsOrphansAndTypeWarnings()
        {
            var ids = Add("Construct Point", "Panel", "Boolean Toggle");
            // Only the Boolean Toggle stays unconnected, so the orphan check must name it; the
            // Point to Panel wire is expected among the type reports as auto-convertible.
            Call("connect_parameters", Wire(ids[0], "Point", ids[1], 0));
            var report = Call("validate_graph", "{\"checks\":[\"orphans\",\"types\",\"dataAccess\"]}");
            Assert.Contains($"\"guid\":\"{ids[2]}\"", report);
            Assert.Contains("\"autoConvertible\":true", report);
            Assert.Contains("\"dataAccessWarnings\":[", report);
        }

        [Fact]
        public void D9_GetRuntimeValueReadsTheSolvedData()
        {
            var ids = Add("Number Slider", "Construct Point");
            Call("connect_parameters", Wire(ids[0], 0, ids[1], "X"));
            // 0.5 on the slider reaches X, so the solved point is (0.5, 0, 0).
            Call("set_values", $"{{\"operations\":[{{\"componentId\":\"{ids[0]}\",\"value\":0.5}}]}}");
            var values = Call("get_runtime_value", $"{{\"componentIds\":[\"{ids[1]}\"]}}");
            Assert.Contains("\"values\":[\"Point3d(0.5, 0, 0)\"]", values);
        }

        [Fact]
        public void D10_FindComponentTypeFindsConstructPoint()
        {
            var found = Call("find_component_type", "{\"query\":\"Construct Point\",\"maxResults\":3}");
            // With maxResults 3, Construct Point must be the first result.
            Assert.StartsWith($"{{\"results\":[{{\"componentTypeId\":\"{ConstructPoint}\"", found);
            Assert.Contains("{\"name\":\"Y coordinate\",\"type\":\"Number\",\"access\":\"item\"}", found);
        }

        [Fact]
        public void D11_EditGraphPlacesComponentsByTypeIdAndName()
        {
            // Three entries: by type id with nickname and position, by name, and an unknown name;
            // only two ids come back, and the failure is reported in the same answer.
            var answer = Call("edit_graph", $"{{\"components\":[{{\"componentTypeId\":\"{ConstructPoint}\",\"nickname\":\"P1\",\"x\":40,\"y\":60}},{{\"name\":\"Number Slider\"}},{{\"name\":\"Zzyzx Qwv\"}}]}}");
            var ids = Ids(answer);
            Assert.Equal(2, ids.Count);
            var pt = Obj<IGH_Component>(ids[0]);
            // Pivot is a PointF, hence the float literals.
            Assert.Equal(("P1", 40f, 60f), (pt.NickName, pt.Attributes.Pivot.X, pt.Attributes.Pivot.Y));
            // A Number Slider is a GH_NumberSlider param, so it is read as a document object
            // rather than a component.
            Assert.IsType<GH_NumberSlider>(Obj<IGH_DocumentObject>(ids[1]));
            Assert.Contains("Could not resolve component name 'Zzyzx Qwv'", answer);
        }

        [Fact]
        public void D12_ConnectParametersWiresOutputToInput()
        {
            var ids = Add("Number Slider", "Construct Point");
            // The short name Y resolves to input index 1, and the slider itself is the source
            // param, so Assert.Same compares the very objects.
            Assert.Contains("\"connected\":1", Call("connect_parameters", Wire(ids[0], 0, ids[1], "Y")));
            Assert.Same(Obj<IGH_Param>(ids[0]), Obj<IGH_Component>(ids[1]).Params.Input[1].Sources.Single());
        }

        [Fact]
        public void D13_DisconnectParametersRemovesTheWire()
        {
            var ids = Add("Number Slider", "Construct Point");
            Call("connect_parameters", Wire(ids[0], 0, ids[1], "Z"));
            // Z resolves to input index 2, which has no sources after the wire is removed.
            Assert.Contains("\"disconnected\":1", Call("disconnect_parameters", Wire(ids[0], 0, ids[1], "Z")));
            Assert.Empty(Obj<IGH_Component>(ids[1]).Params.Input[2].Sources);
        }

        [Fact]
        public void D14_SetValuesWritesSlidersPointsAndParams()
        {
            var ids = Add("Number Slider", "Construct Point", "Data", "Number");
            // Four writes in one batch: the slider gets a value and range, the point a text
            // "{1,2,3}" read as a point, the Data param a string and the Number param 7.5.
            var answer = Call("set_values", "{\"operations\":[" +
                $"{{\"componentId\":\"{ids[0]}\",\"value\":7,\"min\":0,\"max\":20}}," +
                $"{{\"componentId\":\"{ids[1]}\",\"value\":\"{{1,2,3}}\"}},{{\"componentId\":\"{ids[2]}\",\"value\":\"abc\"}},{{\"componentId\":\"{ids[3]}\",\"value\":7.5}}]}}");
            Assert.Contains("\"succeeded\":4", answer);
            // CurrentValue is a decimal, hence 7m.
            Assert.Equal(7m, Obj<GH_NumberSlider>(ids[0]).CurrentValue);
            var pt = Obj<IGH_Component>(ids[1]);
            Assert.Equal(new Rhino.Geometry.Point3d(1, 2, 3), ((GH_Point)pt.Params.Output[0].VolatileData.AllData(true).Single()).Value);
            Assert.Equal("abc", Obj<Param_GenericObject>(ids[2]).VolatileData.AllData(true).Single().ToString());
            Assert.Contains("\"data\":[\"7.5\"]", Call("get_component_value", $"{{\"componentId\":\"{ids[3]}\"}}"));
        }

        [Fact]
        public void D15_GetComponentValueReadsSlidersAndPanels()
        {
            var ids = Add("Number Slider", "Panel");
            Call("set_values", $"{{\"operations\":[{{\"componentId\":\"{ids[0]}\",\"value\":0.75}},{{\"componentId\":\"{ids[1]}\",\"value\":\"hello\"}}]}}");
            Assert.Contains("\"type\":\"slider\",\"name\":\"Number Slider\",\"nickName\":\"Slider\",\"value\":0.75", Call("get_component_value", $"{{\"componentId\":\"{ids[0]}\"}}"));
            Assert.Contains("\"text\":\"hello\"", Call("get_component_value", $"{{\"componentId\":\"{ids[1]}\"}}"));
            // An unknown id yields only a plain message, so Call returns exactly this text.
            Assert.Equal("Component not found: 00000000-0000-0000-0000-000000000009", Call("get_component_value", "{\"componentId\":\"00000000-0000-0000-0000-000000000009\"}"));
        }

        [Fact]
        public void D16_CreateScriptMakesAScriptComponentThatKeepsCodeAndParams()
        {
            var answer = Call("create_script", "{\"language\":\"Python\",\"code\":\"a = x + 1\",\"nickname\":\"Inc\",\"inputs\":[{\"name\":\"n\",\"typeHint\":\"float\"}],\"outputs\":[{\"name\":\"a\"},{\"name\":\"b\"}]}");
            Assert.Contains("\"language\":\"Python\"", answer);
            var script = Obj<IGH_Component>(Ids(answer, "instanceGuid").Single());
            Assert.Equal(new Guid("719467e6-7cf5-4848-99b0-c5dd57e5442c"), script.ComponentGuid);
            // The script component keeps an out output ahead of the requested a and b.
            Assert.Equal(new[] { "out", "a", "b" }, script.Params.Output.Select(p => p.NickName));
            Assert.Equal(("n", "float"), (script.Params.Input[0].NickName, script.Params.Input[0].TypeName));
            // get_component_value returns the script's code.
            Assert.Contains("\"code\":\"a = x + 1\"", Call("get_component_value", $"{{\"componentId\":\"{script.InstanceGuid}\"}}"));

            var cs = Call("create_script", "{\"language\":\"C#\",\"code\":\"A = 1;\"}");
            // For C# the answer also carries a variable guide, and the component is named C#
            // Script.
            Assert.Contains("C# Script Variable Guide", cs);
            Assert.Equal("C# Script", Obj<IGH_Component>(Ids(cs, "instanceGuid").Single()).Name);
        }

        [Fact]
        public void D17_EditGroupsCreatesAndFillsGroups()
        {
            var ids = Add("Number Slider", "Panel");
            // The colour #00FF00 must become ARGB (0, 255, 0); the new group's id is read from
            // groupId.
            var answer = Call("edit_groups", $"{{\"operations\":[{{\"action\":\"create\",\"componentIds\":[\"{ids[0]}\"],\"nickname\":\"Inputs\",\"colour\":\"#00FF00\"}}]}}");
            var group = Obj<GH_Group>(Ids(answer, "groupId").Single());
            // add names the group by its instance id in componentId and puts the panel in it.
            Call("edit_groups", $"{{\"operations\":[{{\"action\":\"add\",\"componentId\":\"{group.InstanceGuid}\",\"componentIds\":[\"{ids[1]}\"]}}]}}");
            Assert.Equal(("Inputs", Color.FromArgb(0, 255, 0).ToArgb()), (group.NickName, group.Colour.ToArgb()));
            // ObjectIDs lists members in the order they were added: slider, then panel.
            Assert.Equal(ids.Select(Guid.Parse), group.ObjectIDs);
        }

        [Fact]
        public void D18_EditClusterBuildsAClusterThatSolves()
        {
            // In connections, id 0 refers to the cluster's own In input and Out output declared in
            // the body and id 1 to the inner Construct Point, so In feeds X and the point leaves
            // through Out.
            const string Body = "\"nickname\":\"ToPoint\",\"inputs\":[{\"name\":\"In\"}],\"outputs\":[{\"name\":\"Out\"}],\"components\":[{\"id\":1,\"name\":\"Construct Point\"}]," +
                "\"connections\":[{\"fromId\":0,\"fromParam\":\"In\",\"toId\":1,\"toParam\":\"X\"},{\"fromId\":1,\"fromParam\":\"Point\",\"toId\":0,\"toParam\":\"Out\"}]}";
            var cluster = Obj<GH_Cluster>(Ids(Call("edit_cluster", "{\"x\":700,\"y\":250," + Body))[0]);
            Assert.Equal(new PointF(700, 250), cluster.Attributes.Pivot);
            // Rebuilt without x/y, the cluster stays where it is.
            Assert.Contains("\"wiresCreated\":2", Call("edit_cluster", $"{{\"componentId\":\"{cluster.InstanceGuid}\"," + Body));
            Assert.Equal(new PointF(700, 250), cluster.Attributes.Pivot);
            var slider = Add("Number Slider")[0];
            // The new slider is left unset; its value, 0.25 by the assertion below, flows through
            // the cluster to the point's X.
            Call("connect_parameters", Wire(slider, 0, cluster.InstanceGuid.ToString(), "In"));
            Assert.Equal("ToPoint", cluster.NickName);
            Assert.Equal(new Rhino.Geometry.Point3d(0.25, 0, 0), ((GH_Point)cluster.Params.Output[0].VolatileData.AllData(true).Single()).Value);
        }

        [Fact]
        public void D19_DeleteComponentsRemovesThemAndNamesTheMissing()
        {
            var ids = Add("Panel", "Construct Point");
            // Two real ids and one that does not exist: both real ones are deleted, and the
            // missing one is named in the same answer.
            var answer = Call("delete_components", $"{{\"componentIds\":[\"{ids[0]}\",\"{ids[1]}\",\"00000000-0000-0000-0000-000000000001\"]}}");
            Assert.Contains("\"deleted\":2", answer);
            Assert.Contains("Component not found: 00000000-0000-0000-0000-000000000001", answer);
            Assert.Null(Obj<IGH_DocumentObject>(ids[0]));
        }

        [Fact]
        public void D20_UndoRedoUndoesTheLastToolsChanges()
        {
            // Creates a cluster, then sends a call with an unparsable id; the undo that follows
            // removes the created cluster, showing the failed call added no undo step.
            var cluster = Ids(Call("edit_cluster", "{\"components\":[{\"id\":1,\"name\":\"Construct Point\"}]}"))[0];
            Call("edit_cluster", "{\"componentId\":\"nope\",\"components\":[{\"id\":1,\"name\":\"Construct Point\"}]}");
            Assert.Contains("\"success\":true", Call("undo_redo", "{\"action\":\"undo\"}"));
            Assert.Null(Obj<IGH_DocumentObject>(cluster));
            Call("undo_redo", "{\"action\":\"redo\"}");
            Assert.NotNull(Obj<GH_Cluster>(cluster));
            // An unknown action returns this message as the tool's text.
            Assert.Equal("Unknown action: 'sideways'. Use 'undo' or 'redo'.", Call("undo_redo", "{\"action\":\"sideways\"}"));

            // Each write tool's record undoes what it did; a batch that changes nothing leaves no step.
            void Step(string action) => Call("undo_redo", $"{{\"action\":\"{action}\"}}");
            var ids = Add("Number Slider", "Construct Point");
            var slider = Obj<IGH_Param>(ids[0]);
            var (x, pivot) = (Obj<IGH_Component>(ids[1]).Params.Input[0], slider.Attributes.Pivot);
            // The second connect changes nothing and adds no step, so the records undone below, in
            // reverse, are delete, layout, connect and edit_graph.
            Call("connect_parameters", Wire(ids[0], 0, ids[1], "X"));
            Call("connect_parameters", Wire(ids[0], 0, ids[1], "X"));
            Call("layout_graph", $"{{\"componentIds\":[\"{ids[0]}\",\"{ids[1]}\"]}}");
            Call("delete_components", $"{{\"componentIds\":[\"{ids[0]}\"]}}");
            // Undoing the delete restores the same slider object as the source of X.
            Step("undo");
            Assert.Same(slider, x.Sources.Single());
            // Undoing the layout puts the slider back at its earlier pivot.
            Step("undo");
            Assert.Equal(pivot, slider.Attributes.Pivot);
            // A single undo clears the wire, which shows only one connect step was recorded.
            Step("undo");
            Assert.Empty(x.Sources);
            // This undo reaches the edit_graph record and removes the placed Construct Point.
            Step("undo");
            Assert.Null(Obj<IGH_DocumentObject>(ids[1]));
            // The two redos bring back the objects and the wire; disconnect's own record then
            // undoes back to the wire.
            Step("redo"); Step("redo");
            Call("disconnect_parameters", Wire(ids[0], 0, ids[1], "X"));
            Step("undo");
            Assert.Same(slider, x.Sources.Single());
        }

        [Fact]
        public void D21_LayoutGraphPlacesSourcesLeftOfRecipients()
        {
            var ids = Add("Construct Point", "Number Slider");
            Call("connect_parameters", Wire(ids[1], 0, ids[0], "X"));
            var answer = Call("layout_graph", $"{{\"componentIds\":[\"{ids[0]}\",\"{ids[1]}\"]}}");
            // The slider feeds the point, so the two fall into two layers with the slider to the
            // left.
            Assert.Contains("\"componentsPositioned\":2,\"layers\":2", answer);
            Assert.True(Obj<IGH_Param>(ids[1]).Attributes.Pivot.X < Obj<IGH_Component>(ids[0]).Attributes.Pivot.X);
        }

        [Fact]
        public void ErrorsComeBackAsTheCodeWordsThem()
        {
            // An unknown tool is not a JSON-RPC error: the call succeeds with isError true and the
            // message as its text.
            Assert.Contains("\"isError\":true", Rpc("tools/call", "{\"name\":\"nope\",\"arguments\":{}}"));
            Assert.Equal("Unknown tool: nope", Call("nope"));
            // A missing tool name is a protocol error, -32602, and an unknown method gets
            // JSON-RPC's method-not-found code, -32601.
            Assert.Contains("{\"code\":-32602,\"message\":\"Missing tool name\"}", Rpc("tools/call", "{}"));
            // Arguments of the wrong shape, here components given as a string, give a message
            // starting with this text.
            Assert.StartsWith("Invalid arguments for 'edit_graph'", Call("edit_graph", "{\"components\":\"x\"}"));
            Assert.Contains("{\"code\":-32601", Rpc("nothing/here"));
        }
    }
}
