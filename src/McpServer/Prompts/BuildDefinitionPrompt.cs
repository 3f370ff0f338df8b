/*
 * Serves a fixed, argument-free prompt that walks an agent through building a Grasshopper
 * definition, from reading document context to final verification. The guidance lives in one
 * constant Markdown string. GetPrompt wraps that string and Description in a single user-role
 * message, so every call returns the same content whatever is passed in.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace Bedrock.McpServer.Prompts;

internal class BuildDefinitionPrompt : IMcpPrompt
{
    /// <summary>
    /// This is a verbatim string, so each doubled quote becomes one literal quote. That keeps the
    /// JSON examples and values such as detail="summary" valid quoted text for the agent. The
    /// backticked tool names reach the agent as literal call names, so they have to be kept in step
    /// with the tool names whenever those change. The batching and error-recovery sections tell the
    /// agent to prefer a few large calls over many small ones.
    /// </summary>
    private const string BuildDefinitionText = @"# Optimal Workflow for Building a Grasshopper Definition

## Step 1: Understand Context
- Call `get_document_info` to learn Rhino units, tolerances, and GH document state.
- Call `get_canvas_state` with `detail=""summary""` to understand existing graph topology.
- If working with an existing definition, identify components by name/nickname before editing.

## Step 2: Plan the Graph
- **Always prefer native Grasshopper components** over C#/Python scripts. Native components are faster, more maintainable, sharable, and easier to debug.
- Only use `create_script` when the required logic cannot be achieved with native components (e.g. custom algorithms, text parsing, API calls).
- Determine which components are needed. Think in terms of data flow: inputs → transforms → outputs.
- Use `find_component_type` to discover available components by name or category.
- Identify which components need configuration (sliders, panels, toggles, expressions).

## Step 3: Create Components (BATCH)
- Create ALL components in a **single** `edit_graph` call. Use `name` for fuzzy matching (no need to call `find_component_type` first for common components).
- Position components logically: inputs on left (low X), processing in middle, outputs on right (high X).
- Example:
```json
{""components"": [
  {""name"": ""Number Slider"", ""nickname"": ""Radius"", ""x"": 100, ""y"": 100},
  {""name"": ""Circle"", ""x"": 400, ""y"": 100},
  {""name"": ""Extrude"", ""x"": 700, ""y"": 100}
]}
```
- The response includes `componentId`, input/output param names, and indices — save these for wiring.

## Step 4: Connect Parameters (BATCH)
- Wire ALL connections in a **single** `connect_parameters` call.
- Use parameter names (not indices) when possible — they're more readable and resilient.
- Example:
```json
{""connections"": [
  {""fromComponentId"": ""<slider-guid>"", ""fromParam"": ""Number"", ""toComponentId"": ""<circle-guid>"", ""toParam"": ""Radius""},
  {""fromComponentId"": ""<circle-guid>"", ""fromParam"": ""Circle"", ""toComponentId"": ""<extrude-guid>"", ""toParam"": ""Base""}
]}
```

## Step 5: Configure Values
- Use `set_values` to configure components in batch:
  - Sliders: set value, min, max, decimalPlaces
  - Panels: set text content
  - Toggles: set true/false
  - Expression: set expression string (e.g., ""x+y*2"")
- If a script component is truly needed, use `create_script` with code, inputs/outputs, and type hints.

## Step 6: Validate
- Call `validate_graph` to check for cycles, orphans, type mismatches, and runtime errors.
- If issues found, fix with `connect_parameters`, `disconnect_parameters`, or `set_values`.
- For persistent errors, call `get_canvas_state` with `hasErrors=true` for details.

## Step 7: Layout
- Call `layout_graph` to arrange the graph cleanly (left-to-right data flow, minimized crossings).
- Optionally pass `componentIds` to layout only newly created components.

## Step 8: Verify
- Call `get_canvas_state` with `detail=""summary""` to confirm the final graph structure.
- Check that component count and connection topology match expectations.

## Batching Best Practices
- **DO**: Create all components in one `edit_graph` call, all wires in one `connect_parameters` call.
- **DO**: Use name-based resolution in `edit_graph` — it removes the need for `find_component_type` lookups.
- **DON'T**: Create components one at a time or wire connections one at a time — each call is marshalled to the UI thread.
- **DON'T**: Call `get_canvas_state` with `detail=""full""` on large documents — use `detail=""summary""` first, then `detail=""full""` with `componentIds` for specific components.

## Error Recovery
- If `edit_graph` fails for some components, the successful ones are still created. Fix failures and retry only the failed components.
- If `edit_graph` cannot resolve a component name, use `find_component_type` to search by keyword or category, then retry with the exact componentTypeId.
- If `connect_parameters` reports fuzzy matches (warnings), verify the wiring with `get_canvas_state`.
- If `validate_graph` finds issues, address them one category at a time (cycles first, then type mismatches, then orphans).
- If a native component produces unexpected output, use `get_runtime_value` to inspect values and check `get_canvas_state` with `hasErrors=true`.
- Use `undo_redo` with action=""undo"" to revert the last operation if something goes wrong.
- **Do not fall back to script components just because a native approach hit an error** — fix the wiring, values, or data tree structure first.";

    /// <summary>
    /// Fixed identifier for this prompt, distinct from the other prompt classes' values
    /// common-patterns and grasshopper-basics.
    /// </summary>
    public string Name => "build-definition";

    /// <summary>
    /// The same text is copied into the GetPrompt result's Description, so the listing wording and
    /// the fetched result always match.
    /// </summary>
    public string
        Description => "Step-by-step workflow for building a Grasshopper definition: planning, component creation, wiring, configuration, validation, and layout. Includes batching best practices and error recovery patterns.";

    /// <summary>
    /// Null, not an empty list, marks this prompt as taking no arguments, so code reading this
    /// property must allow for null.
    /// </summary>
    public List<McpPromptArgument> Arguments => null;

    /// <summary>
    /// The arguments dictionary is never read, so any input, including null or an empty dictionary,
    /// yields the same result.
    /// </summary>
    public McpPromptGetResult GetPrompt(Dictionary<string, string> arguments)
    {
        // A new result object and message list are built on each call, so a caller that changes
        // the returned object does not affect later calls. Only the immutable constant text is
        // shared.
        return new McpPromptGetResult
        {
            Description = Description,
            Messages = new List<McpPromptMessage>
            {
                new()
                {
                    // The whole guide is sent as one user-role message, not split across several
                    // messages.
                    Role = "user",
                    Content = new McpContent
                    {
                        Text = BuildDefinitionText
                    }
                }
            }
        };
    }
}
