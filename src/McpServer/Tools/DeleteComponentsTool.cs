/*
 * Removes the components named by a list of instance GUID strings from the active Grasshopper
 * document as one undoable step, and reports how many were removed. Ids that fail to parse or
 * match nothing are collected as error messages, while the remaining ids are still processed.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.McpServer.Tools;

internal class DeleteComponentsTool : McpToolBase<DeleteComponentsInput>
{
    public override string Name => "delete_components";
    public override string Description =>
        "Deletes one or more Grasshopper components from the canvas by their instanceGuids. " +
        "Records an undo event. " +
        "Example: {\"componentIds\":[\"<guid1>\",\"<guid2>\"]}";

    public override McpInputSchema InputSchema => new()
    {
        Properties =
        {
            ["componentIds"] = new McpPropertySchema
            {
                Type = "array",
                Description = "Array of instanceGuid strings identifying the components to delete",
                Items = new McpPropertySchema { Type = "string" },
            },
        },
        Required = new List<string> { "componentIds" },
    };

    protected override McpToolCallResult Execute(DeleteComponentsInput input)
    {
        // A null or empty list is refused before the document is looked up.
        if (input.ComponentIds == null || input.ComponentIds.Count == 0)
            return McpToolHelper.Error("Missing 'componentIds' parameter");

        var doc = Grasshopper.Instances.ActiveCanvas?.Document;
        if (doc == null)
            return McpToolHelper.Error("No active Grasshopper document");

        var deleted = new List<IGH_DocumentObject>();
        var errors = new List<string>();

        // Ids are handled in order, and a bad id never stops the others.
        foreach (var idStr in input.ComponentIds)
        {
            if (!Guid.TryParse(idStr, out var guid))
            {
                errors.Add($"Invalid GUID: {idStr}");
                continue;
            }

            var obj = doc.FindObject(guid, true);
            if (obj == null)
            {
                errors.Add($"Component not found: {idStr}");
                continue;
            }

            // A repeated id is taken once, so each object is removed and counted once.
            if (!deleted.Contains(obj))
                deleted.Add(obj);
        }

        if (deleted.Count > 0)
        {
            // The undo event is recorded only when something is removed; each removal's action is
            // taken before it, so undo puts the object back with its wires.
            var undo = new GH_UndoRecord("MCP: Delete Components");
            foreach (var obj in deleted)
            {
                undo.AddAction(new GH_RemoveObjectAction(obj));
                doc.RemoveObject(obj, false);
            }
            doc.UndoUtil.RecordEvent(undo);
            // The solution is run only after all removals and the undo record, so the graph is
            // recomputed once.
            doc.NewSolution(true);
        }

        // errors is null rather than an empty list when every id resolved.
        return McpToolHelper.Json(new { deleted = deleted.Count, errors = errors.Count > 0 ? errors : null });
    }
}
