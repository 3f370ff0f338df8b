/*
 * Rearranges Grasshopper canvas objects into left-to-right columns that follow wire direction,
 * either for every non-group object or only for the listed instance GUIDs. Execute collects the
 * objects, and BuildGraph turns wires between them into predecessor and successor links.
 * AssignLayers picks each node's column, and GroupByLayer with ReduceCrossings set the
 * top-to-bottom order inside each column. Column X values come from the widest node per column,
 * while Y values start stacked and are then pulled toward neighbours and pushed apart again.
 * ApplyPositions writes the results as pivots into one undo record; every step reads fields the
 * earlier steps wrote on LayoutNode, so the call order in Execute matters.
 */
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.McpServer.Tools;

internal class LayoutGraphTool : McpToolBase<LayoutGraphInput>
{
    /// <summary>
    /// Extra horizontal space after each column, on top of that column's widest node and
    /// ColumnPadding.
    /// </summary>
    private const float ColumnGap = 200f;
    private const float RowGap = 40f;
    private const float BaseX = 100f;
    private const float BaseY = 100f;
    private const float MinNodeWidth = 80f;
    private const float MinNodeHeight = 30f;
    private const float ColumnPadding = 16f;
    /// <summary>
    /// Each refinement moves a node's centre 65% of the way to its neighbours' median centre; a
    /// centre at 100 with median 200 becomes 0.65*200 + 0.35*100 = 165.
    /// </summary>
    private const float NeighborPullAlpha = 0.65f;
    /// <summary>
    /// Each iteration is a forward sweep, a backward sweep and an overlap pass.
    /// </summary>
    private const int LayoutIterations = 4;
    private const int CrossingPasses = 4;

    public override string Name => "layout_graph";
    public override string Description =>
        "Applies a topology-aware hierarchical layout to components on the canvas. " +
        "Arranges the graph left-to-right following data flow, minimizes wire crossings. " +
        "**Call after creating and wiring components** to clean up positioning. " +
        "Pass componentIds to layout only specific components, or omit to layout all.";

    public override McpInputSchema InputSchema => new()
    {
        Properties = new()
        {
            ["componentIds"] = new McpPropertySchema
            {
                Type = "array",
                Description = "Optional: array of instanceGuid strings to layout. If omitted, layouts all components on the canvas.",
                Items = new McpPropertySchema { Type = "string" }
            }
        },
        Required = null
    };

    protected override McpToolCallResult Execute(LayoutGraphInput input)
    {
        GH_Document? doc = Instances.ActiveCanvas?.Document;
        if (doc == null)
            return McpToolHelper.Error("No active Grasshopper document");

        HashSet<Guid> targetIds = new HashSet<Guid>();
        if (input.ComponentIds != null)
        {
            foreach (string id in input.ComponentIds)
            {
                // Strings that are not GUIDs are skipped; if none parse, targetIds stays empty and
                // every object is laid out.
                if (Guid.TryParse(id, out Guid g))
                    targetIds.Add(g);
            }
        }

        List<IGH_DocumentObject> objects = new List<IGH_DocumentObject>();
        foreach (IGH_DocumentObject obj in doc.Objects)
        {
            if (obj is GH_Group)
                continue;

            // An empty target set means no filter.
            if (targetIds.Count > 0 && !targetIds.Contains(obj.InstanceGuid))
                continue;

            objects.Add(obj);
        }

        if (objects.Count == 0)
            return McpToolHelper.Error("No components found to layout");

        LayoutGraph graph = BuildGraph(objects, doc, targetIds.Count > 0);
        AssignLayers(graph);
        List<List<LayoutNode>> layers = GroupByLayer(graph);
        ReduceCrossings(layers, graph);
        float[] columnX = ComputeColumnPositions(layers);
        AssignInitialYPositions(layers);
        // EnforceNonOverlap runs after both sweeps in each iteration, so the final Y values never
        // overlap within a column even though the sweeps can pull nodes together.
        for (int iter = 0; iter < LayoutIterations; iter++)
        {
            RefineYPositions(layers, graph, leftToRight: true);
            RefineYPositions(layers, graph, leftToRight: false);
            EnforceNonOverlap(layers);
        }

        // One undo record holds the old pivot of every moved object, so that one undo restores the
        // whole layout.
        var undo = new GH_UndoRecord("MCP: Layout Graph");
        // Only objects whose pivot actually changed are counted, so a layout that changes nothing
        // records no undo event.
        int movedCount = ApplyPositions(layers, columnX, undo);
        if (movedCount > 0)
            doc.UndoUtil.RecordEvent(undo);

        Instances.ActiveCanvas?.Refresh();
        return McpToolHelper.Json(new
        {
            success = true,
            componentsPositioned = movedCount,
            layers = layers.Count,
            layerSizes = layers.Select(l => l.Count).ToArray()
        });
    }

    private static LayoutGraph BuildGraph(List<IGH_DocumentObject> objects, GH_Document doc, bool isSubset)
    {
        LayoutGraph graph = new LayoutGraph();

        foreach (IGH_DocumentObject obj in objects)
        {
            // Objects without attributes get a minimum-size box so width and column spacing stay
            // positive.
            RectangleF bounds = obj.Attributes?.Bounds ?? new RectangleF(0, 0, MinNodeWidth, MinNodeHeight);
            graph.Nodes[obj.InstanceGuid] = new LayoutNode
            {
                Object = obj,
                Id = obj.InstanceGuid,
                Width = Math.Max(bounds.Width, MinNodeWidth),
                Height = Math.Max(bounds.Height, MinNodeHeight)
            };
        }

        foreach (IGH_DocumentObject obj in objects)
        {
            List<IGH_Param> inputs = GetInputParams(obj);
            foreach (IGH_Param input in inputs)
            {
                // For a standalone parameter, GetInputParams returns the parameter itself, so its
                // own sources become incoming edges.
                foreach (IGH_Param source in input.Sources)
                {
                    IGH_DocumentObject? sourceObj = source.Attributes?.GetTopLevel?.DocObject;
                    if (sourceObj == null)
                        continue;

                    Guid sourceId = sourceObj.InstanceGuid;
                    // Wires from objects outside the chosen set are ignored, so within a subset
                    // those nodes can act as sources in layer 0.
                    if (graph.Nodes.TryGetValue(sourceId, out LayoutNode? sourceNode) &&
                        graph.Nodes.TryGetValue(obj.InstanceGuid, out LayoutNode? targetNode))
                    {
                        // The Contains checks keep one link per object pair even when several
                        // wires join the same two components, which AssignLayers relies on because
                        // it takes in-degree from Predecessors.Count and decrements once per
                        // Successors entry.
                        if (!sourceNode.Successors.Contains(targetNode))
                            sourceNode.Successors.Add(targetNode);
                        if (!targetNode.Predecessors.Contains(sourceNode))
                            targetNode.Predecessors.Add(sourceNode);
                    }
                }
            }
        }

        return graph;
    }

    private static List<IGH_Param> GetInputParams(IGH_DocumentObject obj)
    {
        if (obj is IGH_Component comp)
            return comp.Params.Input.ToList();
        if (obj is IGH_Param param)
            return param.Sources.Count > 0 ? new List<IGH_Param> { param } : new List<IGH_Param>();
        return new List<IGH_Param>();
    }

    /// <summary>
    /// Kahn-style topological pass that gives each node the longest path length from a source. For
    /// A-&gt;B, A-&gt;C and B-&gt;C, A is 0, B becomes 1, and C is first raised to 1 and then to 2
    /// once B is processed.
    /// </summary>
    private static void AssignLayers(LayoutGraph graph)
    {
        Dictionary<Guid, int> inDegree = new Dictionary<Guid, int>();
        foreach (var kvp in graph.Nodes)
            inDegree[kvp.Key] = kvp.Value.Predecessors.Count;

        Queue<LayoutNode> queue = new Queue<LayoutNode>();
        foreach (var kvp in graph.Nodes)
        {
            if (inDegree[kvp.Key] == 0)
            {
                kvp.Value.Layer = 0;
                queue.Enqueue(kvp.Value);
            }
        }

        int processed = 0;
        while (queue.Count > 0)
        {
            LayoutNode node = queue.Dequeue();
            processed++;

            foreach (LayoutNode succ in node.Successors)
            {
                succ.Layer = Math.Max(succ.Layer, node.Layer + 1);
                inDegree[succ.Id]--;
                if (inDegree[succ.Id] == 0)
                    queue.Enqueue(succ);
            }
        }

        // Nodes in a cycle, or downstream of one, never reach in-degree zero, so they take a layer
        // from their current X instead: X = 700 gives (700-100)/280 = 2.14, truncated to layer 2,
        // and anything left of the first column clamps to 0.
        if (processed < graph.Nodes.Count)
        {
            BedrockLog.Debug($"LayoutGraphTool: {graph.Nodes.Count - processed} nodes in cycles, using position fallback");

            foreach (var kvp in graph.Nodes)
            {
                if (inDegree[kvp.Key] <= 0)
                    continue;

                RectangleF bounds = kvp.Value.Object.Attributes?.Bounds ?? RectangleF.Empty;
                kvp.Value.Layer = Math.Max(0, (int)((bounds.X - BaseX) / (MinNodeWidth + ColumnGap)));
            }
        }
    }

    private static List<List<LayoutNode>> GroupByLayer(LayoutGraph graph)
    {
        // DefaultIfEmpty keeps Max from throwing on an empty node set.
        int maxLayer = graph.Nodes.Values.Select(n => n.Layer).DefaultIfEmpty(0).Max();
        List<List<LayoutNode>> layers = new List<List<LayoutNode>>(maxLayer + 1);
        for (int i = 0; i <= maxLayer; i++)
            layers.Add(new List<LayoutNode>());

        foreach (LayoutNode node in graph.Nodes.Values)
            layers[node.Layer].Add(node);

        foreach (List<LayoutNode> layer in layers)
        {
            // Each column is first ordered by current canvas Y, with missing attributes counted as
            // 0, so the existing vertical arrangement seeds crossing reduction.
            layer.Sort((a, b) => (a.Object.Attributes?.Bounds.Y ?? 0f).CompareTo(b.Object.Attributes?.Bounds.Y ?? 0f));
            for (int i = 0; i < layer.Count; i++)
                layer[i].Order = i;
        }

        return layers;
    }

    /// <summary>
    /// Even passes reorder layers 1 onward by predecessor positions, and odd passes reorder from
    /// the second-to-last layer back to 0 by successor positions, so each sweep uses neighbour
    /// orders that were just updated.
    /// </summary>
    private static void ReduceCrossings(List<List<LayoutNode>> layers, LayoutGraph graph)
    {
        for (int pass = 0; pass < CrossingPasses; pass++)
        {
            if (pass % 2 == 0)
            {
                for (int i = 1; i < layers.Count; i++)
                    OrderByBarycenter(layers[i], predecessorSide: true);
            }
            else
            {
                for (int i = layers.Count - 2; i >= 0; i--)
                    OrderByBarycenter(layers[i], predecessorSide: false);
            }
        }
    }

    /// <summary>
    /// A node's barycentre is the mean Order of its neighbours on one side, so predecessors at
    /// orders 0 and 3 give 1.5, and a node with none keeps its own Order. Neighbours may sit
    /// several layers away because edges can skip layers. List.Sort is not stable, so nodes with
    /// equal barycentres may swap.
    /// </summary>
    private static void OrderByBarycenter(List<LayoutNode> layer, bool predecessorSide)
    {
        Dictionary<Guid, float> barycenters = new Dictionary<Guid, float>();
        foreach (LayoutNode node in layer)
        {
            List<LayoutNode> neighbors = predecessorSide ? node.Predecessors : node.Successors;
            if (neighbors.Count > 0)
                barycenters[node.Id] = (float)neighbors.Average(n => n.Order);
            else
                barycenters[node.Id] = node.Order;
        }

        layer.Sort((a, b) => barycenters[a.Id].CompareTo(barycenters[b.Id]));
        for (int i = 0; i < layer.Count; i++)
            layer[i].Order = i;
    }

    /// <summary>
    /// With BaseX 100 and a widest first-column node of 120, the second column starts at 100 + 120
    /// + 16 + 200 = 436.
    /// </summary>
    private static float[] ComputeColumnPositions(List<List<LayoutNode>> layers)
    {
        float[] positions = new float[layers.Count];
        float x = BaseX;

        for (int i = 0; i < layers.Count; i++)
        {
            positions[i] = x;
            // A layer can be empty when cycle fallback leaves gaps in layer numbers; it still
            // takes MinNodeWidth of space.
            float maxWidth = layers[i].Count > 0 ? layers[i].Max(n => n.Width) : MinNodeWidth;
            x += maxWidth + ColumnPadding + ColumnGap;
        }

        return positions;
    }

    /// <summary>
    /// Stacks each column from BaseY in its current list order, leaving RowGap between nodes; Y is
    /// the node's top edge.
    /// </summary>
    private static void AssignInitialYPositions(List<List<LayoutNode>> layers)
    {
        foreach (List<LayoutNode> layer in layers)
        {
            float y = BaseY;
            foreach (LayoutNode node in layer)
            {
                node.Y = y;
                y += node.Height + RowGap;
            }
        }
    }

    /// <summary>
    /// The forward sweep pulls each node toward its predecessors, whose Y values were already
    /// updated earlier in the same sweep, and the backward sweep does the same with successors. The
    /// target is the median of neighbour centres, averaging the middle two for an even count, so
    /// centres 50, 90 and 300 give 90 and one far neighbour cannot drag the node.
    /// </summary>
    private static void RefineYPositions(List<List<LayoutNode>> layers, LayoutGraph graph, bool leftToRight)
    {
        int startLayer = leftToRight ? 0 : layers.Count - 1;
        int endLayer = leftToRight ? layers.Count : -1;
        int step = leftToRight ? 1 : -1;

        for (int layerIdx = startLayer; layerIdx != endLayer; layerIdx += step)
        {
            foreach (LayoutNode node in layers[layerIdx])
            {
                List<LayoutNode> neighbors = leftToRight ? node.Predecessors : node.Successors;
                if (neighbors.Count == 0)
                    continue;

                List<float> neighborYs = neighbors
                    .Select(n => n.Y + n.Height / 2f)
                    .OrderBy(v => v)
                    .ToList();

                float medianY;
                int mid = neighborYs.Count / 2;
                if (neighborYs.Count % 2 == 0)
                    medianY = (neighborYs[mid - 1] + neighborYs[mid]) / 2f;
                else
                    medianY = neighborYs[mid];

                float currentCenterY = node.Y + node.Height / 2f;
                float newCenterY = NeighborPullAlpha * medianY + (1 - NeighborPullAlpha) * currentCenterY;
                node.Y = newCenterY - node.Height / 2f;
            }
        }
    }

    /// <summary>
    /// Sorts each column by Y and only pushes nodes downward, so a crowded column grows downward
    /// from its topmost node; the reordered lists are what ApplyPositions then walks.
    /// </summary>
    private static void EnforceNonOverlap(List<List<LayoutNode>> layers)
    {
        foreach (List<LayoutNode> layer in layers)
        {
            layer.Sort((a, b) => a.Y.CompareTo(b.Y));
            for (int i = 1; i < layer.Count; i++)
            {
                LayoutNode prev = layer[i - 1];
                LayoutNode cur = layer[i];
                float minY = prev.Y + prev.Height + RowGap;
                if (cur.Y < minY)
                    cur.Y = minY;
            }
        }
    }

    /// <summary>
    /// The GH_PivotAction is created before Pivot is assigned so it captures the old position, and
    /// ExpireLayout makes the attributes recompute their bounds at the new pivot.
    /// </summary>
    private static int ApplyPositions(List<List<LayoutNode>> layers, float[] columnX, GH_UndoRecord undo)
    {
        int moved = 0;
        for (int layerIdx = 0; layerIdx < layers.Count; layerIdx++)
        {
            foreach (LayoutNode node in layers[layerIdx])
            {
                node.X = columnX[layerIdx];
                IGH_DocumentObject obj = node.Object;
                if (obj.Attributes == null)
                    obj.CreateAttributes();

                PointF newPivot = new PointF(node.X, node.Y);
                if (obj.Attributes.Pivot != newPivot)
                {
                    undo.AddAction(new GH_PivotAction(obj));
                    obj.Attributes.Pivot = newPivot;
                    obj.Attributes.ExpireLayout();
                    moved++;
                }
            }
        }
        return moved;
    }

    /// <summary>
    /// Working state for one canvas object: Order is its index within its column for barycentre
    /// sorting, Y is its top edge, and X is set only when positions are applied.
    /// </summary>
    private class LayoutNode
    {
        public IGH_DocumentObject Object = null!;
        public Guid Id;
        public int Layer;
        public int Order;
        public float X;
        public float Y;
        public float Width;
        public float Height;
        /// <summary>
        /// Each list holds distinct nodes only, because BuildGraph checks Contains before adding.
        /// </summary>
        public List<LayoutNode> Predecessors = new List<LayoutNode>();
        public List<LayoutNode> Successors = new List<LayoutNode>();
    }

    private class LayoutGraph
    {
        public Dictionary<Guid, LayoutNode> Nodes = new Dictionary<Guid, LayoutNode>();
    }
}
