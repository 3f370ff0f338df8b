/*
 * Serves a fixed reference prompt on Grasshopper fundamentals for agents to read before building
 * anything. It covers the data flow model, data trees, component categories, wiring and type
 * conversion rules, parameter modifiers, data matching and units. Like the other prompt classes,
 * it takes no arguments and returns its constant Markdown text with Description as one user-role
 * message, identical on every call.
 */
using System.Collections.Generic;

namespace Bedrock.McpServer.Prompts;

internal class GrasshopperBasicsPrompt : IMcpPrompt
{
    /// <summary>
    /// This is a verbatim string, so doubled quotes become single quotes in the text an agent
    /// receives. That applies to the quoted words in prose and to the JSON in the modifier table.
    /// The modifier table repeats the set_values JSON shown in CommonPatternsPrompt, so a change to
    /// accepted keys has to be made in both texts or agents get conflicting instructions. The
    /// type-compatibility lists are plain guidance text; nothing here checks wiring against them.
    /// The tool names in backticks are passed on as literal call names.
    /// </summary>
    private const string GrasshopperBasicsText = @"# Grasshopper Fundamentals

## What is Grasshopper?
Grasshopper is a visual programming environment for Rhino 3D. Programs are called ""definitions"" — directed acyclic graphs (DAGs) of components connected by wires on a canvas.

## Data Flow Model
- Data flows LEFT → RIGHT through wires connecting component outputs to inputs.
- Each component has input parameters (left side) and output parameters (right side).
- When an input changes, all downstream components automatically recompute (""solve"").
- Components are identified by instanceGuid (unique per canvas instance) and componentTypeId (identifies the component *type*).

## Data Trees (Critical Concept)
Grasshopper's core data structure is the **data tree** — a hierarchical collection of branches, each containing a list of items.
- **Item access**: Component processes one item at a time (default).
- **List access**: Component receives an entire branch as a list.
- **Tree access**: Component receives the full tree structure.
- **Grafting** ({0;0;0}): Wraps each item in its own branch — turns a flat list into N branches of 1 item.
- **Flattening** ({0}): Collapses all branches into a single flat list.
- **Simplify**: Removes redundant path segments (e.g., {0;0;0} → {0}).
- Data matching rules (Longest List, Shortest List, Cross Reference) control how mismatched branch lengths combine.

## Component Categories (Major)
| Category | Purpose | Example Components |
|----------|---------|-------------------|
| Params | Input parameters, data containers | Number Slider, Panel, Boolean Toggle, Point, Colour Swatch |
| Maths | Arithmetic, trig, expressions | Addition, Multiplication, Expression, Range, Series |
| Sets | Lists, trees, data management | List Item, Dispatch, Partition, Flip Matrix, Merge |
| Vector | Points, vectors, planes | Construct Point, Unit Vector, XY Plane, Deconstruct |
| Curve | Curve creation and analysis | Line, Circle, Polyline, Divide Curve, Offset, Fillet |
| Surface | Surface ops, UV, trimming | Loft, Extrude, Offset Surface, Brep Join, Isotrim |
| Mesh | Mesh creation and editing | Mesh Box, Mesh Join, Weld, Deconstruct Mesh |
| Transform | Move, rotate, scale, mirror | Move, Rotate, Scale, Orient, Mirror |
| Intersect | Boolean ops, intersections | Region Intersection, Brep|Brep, Curve|Plane, Split |
| Display | Preview, colours, materials | Custom Preview, Colour Swatch, Point Display |

## Key Component Types
- **Number Slider**: Draggable numeric input. Has min/max/value/decimalPlaces. Set via `set_values`.
- **Panel**: Text display/input. Can hold multi-line strings and show data tree contents.
- **Boolean Toggle**: True/false switch.
- **Expression** (Evaluate): Accepts a math expression string (e.g., `x+y*2`) with variable inputs auto-created.
- **Script components**: C#/Python code blocks with configurable inputs/outputs. Use `create_script` to set code.
  **Only use scripts when no native components can achieve the goal.** Native components are preferred for performance, maintainability, and shareability.
- **Cluster**: Reusable sub-graph packaged as a single component. Use `edit_cluster` to build.

## Wiring Rules
- An output can connect to multiple inputs (fan-out).
- An input can receive from multiple outputs (data merges in order).
- Connecting incompatible types produces runtime errors (see Type Compatibility below).

## Type Compatibility

### Auto-Conversions (Safe — no warnings)
These wire connections work automatically:
- int ↔ double ↔ float (numeric widening)
- Point3d → Vector3d (reinterpret XYZ as direction)
- Vector3d → Point3d (reinterpret as position)
- bool → int (true=1, false=0)
- int/double → bool (0=false, non-zero=true)
- any → string (via ToString)
- Line → Curve (Line is a Curve subtype)
- Arc → Curve, Circle → Curve, Polyline → Curve
- Brep → Surface (if single-face Brep)
- Surface → Brep (auto-wrapped)
- Mesh → GeometryBase
- Interval → Domain

### Conversions That May Lose Data (warnings)
- double → int (truncation)
- string → number (parse, fails on non-numeric)
- Brep → Mesh (auto-meshing, loses NURBS precision)
- Curve → Polyline (auto-discretization)
- Tree → single Item (takes first item, ignores rest)

### Incompatible Types (runtime errors)
- Curve → Number (no conversion path)
- Brep → Point3d (no conversion path)
- string → Curve/Brep/Mesh (geometry can't parse from text)
- Colour → Point3d

## Parameter Modifiers Quick Reference
Set via `set_values` with `targetParameterName`:
| Modifier | JSON | Effect |
|----------|------|--------|
| Graft | {""mapping"":""graft""} | Each item → own branch |
| Flatten | {""mapping"":""flatten""} | All branches → one list |
| Simplify | {""simplify"":true} | Remove redundant path nesting |
| Reverse | {""reverse"":true} | Reverse item order per branch |
| Expression | {""expression"":""x*2""} | Filter/transform via expression |
| Reparameterize | {""reparameterize"":true} | Reparameterize curves/surfaces to 0–1 domain |

## Data Matching Rules
When two inputs have different branch counts or list lengths:
- **Longest List** (default): Last item of shorter list repeats to match longer
- **Shortest List**: Extra items in longer list are dropped
- **Cross Reference**: Every item in A pairs with every item in B (cartesian product)

Set matching via the component's right-click menu or via dedicated Cross Reference/Shortest List components.

## Units & Tolerance
- Grasshopper inherits Rhino's document units (mm, m, inches, feet, etc.).
- Use `get_document_info` to check active units and tolerances before creating geometry.
- Absolute tolerance affects Boolean operations, intersections, and joins.";

    /// <summary>
    /// Fixed identifier for this prompt, distinct from build-definition and common-patterns used by
    /// the sibling classes.
    /// </summary>
    public string Name => "grasshopper-basics";

    /// <summary>
    /// Also returned as the result's Description. It asks agents to read this prompt first, which
    /// pairs it with the build-definition workflow.
    /// </summary>
    public string
        Description => "Essential Grasshopper knowledge: data flow model, data trees, component categories, and key concepts. Read this before building definitions.";

    /// <summary>
    /// Null, not an empty list, marks this prompt as taking no arguments.
    /// </summary>
    public List<McpPromptArgument> Arguments => null;

    /// <summary>
    /// The arguments dictionary is never read, so null, empty or unexpected entries all produce the
    /// same output.
    /// </summary>
    public McpPromptGetResult GetPrompt(Dictionary<string, string> arguments)
    {
        // A fresh result and message list are created per call, so callers may change what they
        // receive without affecting later requests.
        return new McpPromptGetResult
        {
            Description = Description,
            Messages = new List<McpPromptMessage>
            {
                new()
                {
                    // The whole reference is sent as one user-role message rather than being split
                    // by section.
                    Role = "user",
                    Content = new McpContent
                    {
                        Text = GrasshopperBasicsText
                    }
                }
            }
        };
    }
}
