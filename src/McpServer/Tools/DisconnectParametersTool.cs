/*
 * Removes wires between Grasshopper parameters in a batch, using the same input shape as
 * connect_parameters. It looks objects up by GUID the same way and calls ConnectParametersTool's
 * two resolve methods, so a fuzzy match or first-parameter fallback can choose the wire to remove;
 * resolution warnings are not passed to the caller. Each failing request adds an error and the
 * loop continues. All removals share one undo record, committed together with a new solution only
 * when at least one wire was removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.McpServer.Tools;

internal class DisconnectParametersTool : McpToolBase<ConnectionsInput>
{
    public override string Name => "disconnect_parameters";
    public override string Description =>
        "Removes wire connections between components. Uses the same argument format as connect_parameters. " +
        "Example: {\"connections\":[{\"fromComponentId\":\"<guid>\",\"fromParam\":\"Result\",\"toComponentId\":\"<guid>\",\"toParam\":\"Radius\"}]}";

    public override McpInputSchema InputSchema => new McpInputSchema
    {
        Properties = new Dictionary<string, McpPropertySchema>
        {
            ["connections"] = new() { Type = "array", Description = "Array of connections to remove. Each: { fromComponentId: string (instanceGuid), fromParam: string (name or index), toComponentId: string (instanceGuid), toParam: string (name or index) }.", Items = new() { Type = "object" } },
        },
        Required = new List<string> { "connections" },
    };

    protected override McpToolCallResult Execute(ConnectionsInput input)
    {
        if (input.Connections == null || input.Connections.Count == 0)
            return McpToolHelper.Error("Missing 'connections' parameter");

        var doc = Instances.ActiveCanvas?.Document;
        if (doc == null)
            return McpToolHelper.Error("No active Grasshopper document");

        var disconnected = 0;
        var errors = new List<string>();
        // One undo record for the whole batch, holding each target param's wires from before the
        // removal; it is recorded only when a wire was removed.
        var undo = new GH_UndoRecord("MCP: Disconnect Parameters");

        foreach (var conn in input.Connections)
        {
            try
            {
                var fromGuid = Guid.TryParse(conn.FromComponentId, out var fg) ? fg : Guid.Empty;
                var toGuid = Guid.TryParse(conn.ToComponentId, out var tg) ? tg : Guid.Empty;

                if (fromGuid == Guid.Empty || toGuid == Guid.Empty)
                {
                    errors.Add("Invalid fromComponentId or toComponentId GUID");
                    continue;
                }

                var fromObj = doc.FindObject(fromGuid, true);
                var toObj = doc.FindObject(toGuid, true);

                if (fromObj == null || toObj == null)
                {
                    // Unlike connect_parameters, the error does not say which of the two ids
                    // failed.
                    errors.Add("Component not found");
                    continue;
                }

                var sourceResult = ConnectParametersTool.ResolveOutputParam(fromObj, conn.FromParam);
                var targetResult = ConnectParametersTool.ResolveInputParam(toObj, conn.ToParam);

                // The resolve details, such as the requested name, are dropped here, so the caller
                // gets only this generic message.
                if (sourceResult.Param == null || targetResult.Param == null)
                {
                    errors.Add("Parameter not found");
                    continue;
                }

                // The wire must already exist, matched by the source's instance GUID; if not,
                // nothing is added to the undo record and an error is reported.
                var hasConnection = targetResult.Param.Sources.Any(src => src.InstanceGuid == sourceResult.Param.InstanceGuid);

                if (hasConnection)
                {
                    // The action snapshots the target's wires before RemoveSource, so undo brings
                    // the removed wire back.
                    undo.AddAction(new GH_WireAction(targetResult.Param));
                    targetResult.Param.RemoveSource(sourceResult.Param);
                    disconnected++;
                }
                else
                {
                    errors.Add($"No connection exists between {fromObj.Name}.{sourceResult.Param.Name} and {toObj.Name}.{targetResult.Param.Name}");
                }
            }
            catch (Exception ex)
            {
                errors.Add($"Error: {ex.Message}");
            }
        }

        if (disconnected > 0)
        {
            // One record makes the whole batch a single undo step, and the new solution recomputes
            // the document without the removed wires.
            doc.UndoUtil.RecordEvent(undo);
            doc.NewSolution(true);
        }

        return McpToolHelper.Json(new
        {
            disconnected,
            errors = errors.Count > 0 ? errors : null,
        });
    }
}
