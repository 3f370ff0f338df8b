/*
 * Handles the undo_redo tool by running Undo or Redo on the active canvas document and then asking
 * Grasshopper to solve again. It needs both a document editor and an active canvas document.
 * Otherwise it returns an error and changes nothing.
 */
using System;
using Grasshopper.Kernel;

namespace Bedrock.McpServer.Tools
{
    internal class UndoRedoTool : McpToolBase<UndoRedoInput>
    {
        public override string Name => "undo_redo";

        public override string Description =>
            "Undo or redo the last operation on the Grasshopper canvas. All MCP write operations " +
            "(edit_graph, connect_parameters, set_values, etc.) create undo records and can be reversed. " +
            "Example: {\"action\":\"undo\"}";

        public override McpInputSchema InputSchema => new McpInputSchema
        {
            Properties =
            {
                ["action"] = new McpPropertySchema
                {
                    Type = "string",
                    Description = "The action to perform: 'undo' or 'redo'",
                    Enum = new System.Collections.Generic.List<string> { "undo", "redo" }
                }
            },
            Required = new System.Collections.Generic.List<string> { "action" }
        };

        protected override McpToolCallResult Execute(UndoRedoInput input)
        {
            var action = input.Action;
            // The editor check comes before the canvas lookup, so a missing editor reports its own
            // error even when a document could be found.
            if (Grasshopper.Instances.DocumentEditor == null)
                return McpToolHelper.Error("No Grasshopper editor available");

            var doc = Grasshopper.Instances.ActiveCanvas?.Document;
            if (doc == null)
                return McpToolHelper.Error("No active Grasshopper document");

            // The action is lowercased, so "Undo" also matches, while a null action falls through
            // to the unknown-action error.
            switch (action?.ToLowerInvariant())
            {
                case "undo":
                    doc.Undo();
                    // NewSolution(true) expires every object and recomputes, so outputs reflect
                    // the restored graph state rather than stale data.
                    doc.NewSolution(true);
                    return McpToolHelper.Json(new { action = "undo", success = true });

                case "redo":
                    doc.Redo();
                    doc.NewSolution(true);
                    return McpToolHelper.Json(new { action = "redo", success = true });

                default:
                    return McpToolHelper.Error($"Unknown action: '{action}'. Use 'undo' or 'redo'.");
            }
        }
    }
}
