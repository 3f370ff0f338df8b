/*
 * Applies a list of group operations to the active Grasshopper document. Execute dispatches each
 * operation on its lower-cased action: create builds a new GH_Group, while update, add, remove and
 * delete first look up an existing group by instance guid through FindGroup. Each change adds an
 * action to one shared undo record, which is committed only when changeCount is above zero, and
 * the canvas is refreshed at the end. A bad operation adds an error and the loop moves on, so one
 * call can partly succeed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.McpServer.Tools;

internal class EditGroupsTool : McpToolBase<EditGroupsInput>
{
    public override string Name => "edit_groups";
    public override string Description =>
        "Creates, updates, or deletes Grasshopper groups. " +
        "Operations: 'create' (new group from componentIds), 'update' (change nickname/colour/description), " +
        "'add' (add members), 'remove' (remove members), 'delete' (delete group). " +
        "Example: {\"operations\":[{\"action\":\"create\",\"componentIds\":[\"<guid1>\",\"<guid2>\"]," +
        "\"nickname\":\"Inputs\",\"colour\":\"#4488FF\"}]}";

    public override McpInputSchema InputSchema => new()
    {
        Properties =
        {
            ["operations"] = new McpPropertySchema
            {
                Type = "array",
                Description = "Array of group operations. Each: { action: 'create'|'update'|'add'|'remove'|'delete', " +
                              "componentId?: string (group instanceGuid, required for update/add/remove/delete), " +
                              "componentIds?: string[] (instanceGuids of components to include), " +
                              "nickname?: string, description?: string, colour?: string ('#RRGGBB') }",
                Items = new McpPropertySchema { Type = "object" }
            }
        },
        Required = new List<string> { "operations" }
    };

    protected override McpToolCallResult Execute(EditGroupsInput input)
    {
        if (input.Operations == null || input.Operations.Count == 0)
            return McpToolHelper.Error("Missing 'operations' parameter");

        var doc = Instances.ActiveCanvas?.Document;
        if (doc == null)
            return McpToolHelper.Error("No active Grasshopper document");

        int changeCount = 0;
        var errors = new List<string>();
        var results = new List<object>();

        var undo = new GH_UndoRecord("MCP: Edit Groups");

        foreach (var op in input.Operations)
        {
            // A missing action lower-cases to null and falls to the default case as an unknown
            // action.
            var action = op.Action?.ToLowerInvariant();

            switch (action)
            {
            case "create":
            {
                var group = new GH_Group();
                if (!string.IsNullOrEmpty(op.Nickname))
                    group.NickName = op.Nickname;
                if (!string.IsNullOrEmpty(op.Description))
                    group.Description = op.Description;
                // A colour string that FromHtml cannot parse is dropped by the empty catch,
                // leaving the group's default colour while the other fields still apply; '#4488FF'
                // parses as a hex RGB colour.
                if (!string.IsNullOrEmpty(op.Colour))
                {
                    try { group.Colour = ColorTranslator.FromHtml(op.Colour); }
                    catch { }
                }

                if (op.ComponentIds != null)
                {
                    foreach (var idStr in op.ComponentIds)
                    {
                        // Unparsable ids are skipped without an error, and parsed ids are added
                        // without checking that the document contains them.
                        if (Guid.TryParse(idStr, out var cid))
                            group.AddObject(cid);
                    }
                }

                doc.AddObject(group, false, int.MaxValue);
                undo.AddAction(new GH_AddObjectAction(group));
                // ExpireCaches runs after the group is in the document so its cached state is
                // rebuilt from the members set above.
                group.ExpireCaches();
                changeCount++;
                results.Add(new { action = "created", groupId = group.InstanceGuid.ToString(), nickname = group.NickName });
                break;
            }

            case "update":
            {
                var group = FindGroup(doc, op.ComponentId);
                if (group == null)
                {
                    errors.Add("Group not found for 'update'");
                    // Inside the switch, continue moves to the next operation, so a missing group
                    // adds no result entry.
                    continue;
                }

                // The generic action is added before any property changes so it can restore the
                // group's earlier state on undo.
                undo.AddAction(new GH_GenericObjectAction(group));
                // Unlike create, update uses null checks, so an empty nickname or description
                // clears the field; colour still needs a non-empty string.
                if (op.Nickname != null)
                    group.NickName = op.Nickname;
                if (op.Description != null)
                    group.Description = op.Description;
                if (!string.IsNullOrEmpty(op.Colour))
                {
                    try { group.Colour = ColorTranslator.FromHtml(op.Colour); }
                    catch { }
                }

                group.ExpireCaches();
                changeCount++;
                results.Add(new { action = "updated", groupId = group.InstanceGuid.ToString() });
                break;
            }

            case "add":
            {
                var group = FindGroup(doc, op.ComponentId);
                if (group == null)
                {
                    errors.Add("Group not found for 'add'");
                    continue;
                }

                // Without componentIds nothing is recorded or counted, yet an "added" result is
                // still reported.
                if (op.ComponentIds != null)
                {
                    undo.AddAction(new GH_GenericObjectAction(group));
                    foreach (var idStr in op.ComponentIds)
                    {
                        if (Guid.TryParse(idStr, out var cid))
                            group.AddObject(cid);
                    }
                    group.ExpireCaches();
                    changeCount++;
                }
                results.Add(new { action = "added", groupId = group.InstanceGuid.ToString() });
                break;
            }

            case "remove":
            {
                var group = FindGroup(doc, op.ComponentId);
                if (group == null)
                {
                    errors.Add("Group not found for 'remove'");
                    continue;
                }

                // Same pattern as add: ids that fail to parse are skipped, and a call without
                // componentIds reports "removed" without changing anything.
                if (op.ComponentIds != null)
                {
                    undo.AddAction(new GH_GenericObjectAction(group));
                    foreach (var idStr in op.ComponentIds)
                    {
                        if (Guid.TryParse(idStr, out var cid))
                            group.RemoveObject(cid);
                    }
                    group.ExpireCaches();
                    changeCount++;
                }
                results.Add(new { action = "removed", groupId = group.InstanceGuid.ToString() });
                break;
            }

            case "delete":
            {
                var group = FindGroup(doc, op.ComponentId);
                if (group == null)
                {
                    errors.Add("Group not found for 'delete'");
                    continue;
                }

                // The removal action is recorded before the object leaves the document, so undo
                // can restore it.
                undo.AddAction(new GH_RemoveObjectAction(group));
                doc.RemoveObject(group, false);
                changeCount++;
                results.Add(new { action = "deleted", groupId = group.InstanceGuid.ToString() });
                break;
            }

            default:
                errors.Add($"Unknown action: '{op.Action}'");
                continue;
            }
        }

        // When nothing changed, the empty record is not pushed onto the undo stack.
        if (changeCount > 0)
            doc.UndoUtil.RecordEvent(undo);
        Instances.ActiveCanvas?.Refresh();

        return McpToolHelper.Json(new
        {
            ChangeCount = changeCount,
            Results = results,
            Errors = errors.Count > 0 ? errors : null
        });
    }

    /// <summary>
    /// Returns null for an empty or unparsable id, and the 'as' cast also yields null when the guid
    /// belongs to an object that is not a group.
    /// </summary>
    private static GH_Group? FindGroup(GH_Document doc, string? componentId)
    {
        if (string.IsNullOrEmpty(componentId)) return null;
        if (!Guid.TryParse(componentId, out var gid)) return null;
        return doc.FindObject(gid, true) as GH_Group;
    }
}
