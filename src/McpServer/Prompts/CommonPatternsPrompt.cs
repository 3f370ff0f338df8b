/*
 * Serves a fixed prompt of Grasshopper recipes as Markdown: lofting, data tree operations, Series
 * versus Range, curve division, solid Booleans and vector-driven copies. It has the same shape as
 * the other prompt classes: a constant text, a fixed name, no arguments, and a GetPrompt that
 * wraps the text and Description into one user message.
 */
using System.Collections.Generic;

namespace Bedrock.McpServer.Prompts;

internal class CommonPatternsPrompt : IMcpPrompt
{
    /// <summary>
    /// Doubled quotes in this verbatim string produce literal JSON snippets such as
    /// {"mapping":"graft"}. Those keys and values must stay in line with what set_values accepts
    /// for parameter modifiers, so an agent copying a recipe sends settings the tool understands.
    /// </summary>
    private const string CommonPatternsText = @"# Common Grasshopper Patterns

## 1. Loft Between Curves
Create a surface by lofting through a series of section curves.

**Components**: Curves (multiple) → Merge/List → Loft → optional: Cap Holes

**Key**: Connect all section curves to a single Merge component (in order), then to Loft. The Loft type parameter controls the interpolation style.

## 2. Data Tree Manipulation
Common tree operations when dealing with multi-branch data:

| Operation | How |
|-----------|-----|
| Flatten a tree to a list | Set parameter modifier: simplify or flatten. Or use `Flatten Tree` component |
| Graft items into branches | Set parameter modifier: graft. Or use `Graft Tree` component |
| Flip rows ↔ columns | `Flip Matrix` component |
| Extract one branch | `Tree Branch` with path index |
| Merge trees side by side | `Merge` component (preserves branch structure) |
| Match tree structures | `Entwine` component for explicit path control |

**set_values approach**: Use `set_values` with `targetParameterName` and JSON `{""mapping"":""graft""}`, `{""mapping"":""flatten""}`, or `{""simplify"":true}` to set parameter modifiers programmatically.

## 3. Series and Range for Numeric Sequences
- **Series**: Start + Step + Count → evenly spaced numbers (e.g., 0, 10, 20, 30...)
- **Range**: Domain + Count → evenly divided domain (e.g., 0.0 to 1.0 in 10 steps)
- **Sequence**: Pattern-based number sequences

Use Series for absolute spacing, Range for normalized/relative spacing.

## 4. Curve Division and Frames
Distribute elements along a curve.

**Components**: Curve → Divide Curve (Count) → outputs: Points, Tangent Vectors, Parameters → Perp Frames → Orient objects to frames

**Key**: Divide Curve returns points AND tangent vectors AND curve parameters. Use Perp Frames for full orientation planes along the curve.

## 5. Boolean Operations (Solid)
Combine 3D geometry using Boolean operations.

**Components**: Brep A + Brep B → Solid Union / Solid Difference / Solid Intersection

**Key**: Inputs must be closed Breps (solids). Check with `Is Closed` beforehand. Boolean operations are sensitive to tolerance — check document tolerance with `get_document_info`.

## 6. Move/Copy Pattern
Create copies of geometry at different positions.

**Components**: Geometry → Move (with Vector) or Series/Range of vectors → multiple copies

**Key**: To create an array, generate a list of translation vectors (e.g., Series for X offsets) and connect to Move. Grasshopper's data matching automatically creates one copy per vector.";

    public string Name => "common-patterns";

    public string
        Description => "Ready-to-use recipes for common Grasshopper patterns: point attractor, surface panelization, data tree manipulation, Voronoi, lofting, and more.";

    /// <summary>
    /// Null marks the prompt as taking no arguments.
    /// </summary>
    public List<McpPromptArgument> Arguments => null;

    /// <summary>
    /// The arguments are ignored; the result depends only on Description and the constant text, so
    /// repeated calls return equal content.
    /// </summary>
    public McpPromptGetResult GetPrompt(Dictionary<string, string> arguments)
    {
        return new McpPromptGetResult
        {
            Description = Description,
            Messages = new List<McpPromptMessage>
            {
                new()
                {
                    // The full recipe text goes out as a single user-role message.
                    Role = "user",
                    Content = new McpContent
                    {
                        Text = CommonPatternsText
                    }
                }
            }
        };
    }
}
