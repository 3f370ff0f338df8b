/*
 * Arranges the selected components and standalone parameters of a Grasshopper document into
 * left-to-right columns that follow their wires, as one undoable step. Execute runs five phases in
 * a fixed order on the same selection. Column assignment sets pivot X. Crossing reduction reorders
 * each column and stores that order in pivot Y. Block alignment reads the order back and sets
 * final heights. Spacing then pushes crowded neighbours apart, and standalone params are lined up
 * with the component ports they wire to. All phases share the layer map from the first phase and
 * one undo record, and edges count only wires between selected objects, so only selected objects
 * move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Bedrock.Commands
{
    /// <summary>
    /// Component graph layout algorithm. Translates selected components.
    /// Uses topological layering, median crossing minimization, and
    /// straight-line connection param alignment.
    /// </summary>
    public static class LayoutCommand
    {
        /// <summary>
        /// Horizontal gap added after the widest object of each column. With column widths 100 and
        /// 80, the columns start at X 0 and 150 before the selection offset is applied.
        /// </summary>
        const float LevelSpacing = 50f;
        /// <summary>
        /// Smallest vertical gap between stacked objects in one column, used both by compaction and
        /// by EnforceVerticalSpacing.
        /// </summary>
        const float VerticalPadding = 20f;
        /// <summary>
        /// Sweeps alternate direction: sweeps 0 and 2 go left to right, sweeps 1 and 3 go right to
        /// left.
        /// </summary>
        const int CrossingMinimizationSweeps = 4;

        public static void Execute(GH_Document doc)
        {
            // Only components and params take part; any other selected document object is ignored
            // and keeps its place.
            var selected = doc.SelectedObjects().FindAll(
                o => o is IGH_Component || o is IGH_Param);
            // With nothing eligible selected, no undo event is recorded and the canvas is not
            // refreshed.
            if (selected.Count == 0) return;

            var undoRecord = new GH_UndoRecord("Layout Selection");

            // Mean of the bounds centres, taken before anything moves. Phase 4 shifts its result
            // so the new mean lands here, which keeps the selection at the same overall height.
            float originalCenterY = selected.Average(
                o => o.Attributes.Bounds.Top + o.Attributes.Bounds.Height / 2);

            // Must run first: every later phase reads the returned layer map.
            var layerMap = TopologicalSort(selected, undoRecord);
            // Must run before BrandesKopfPosition, which sorts each column on the Pivot.Y values
            // this phase writes; swapping them would align from the user's original heights
            // instead of the reduced-crossing order.
            MedianCrossingMinimization(selected, layerMap, undoRecord);
            BrandesKopfPosition(selected, layerMap, undoRecord, originalCenterY);
            // Reads the heights after alignment and only ever pushes objects down until each pair
            // in a column is VerticalPadding apart.
            EnforceVerticalSpacing(selected, layerMap, undoRecord);
            // Runs last so params snap to component ports at their final heights.
            AlignConnectionParams(selected, undoRecord);

            // An empty record is not pushed onto the undo stack.
            if (undoRecord.ActionCount > 0)
                doc.UndoUtil.RecordEvent(undoRecord);

            Instances.ActiveCanvas?.Refresh();
        }

        // ==================== Phase 2: Layer Assignment ====================

        static Dictionary<IGH_DocumentObject, int> TopologicalSort(
            List<IGH_DocumentObject> selected, GH_UndoRecord undoRecord)
        {
            // Columns are assigned by walking upstream from sinks: each object's longest wire
            // distance to a selected sink becomes its distance, and the distances are then flipped
            // so sources sit in column 0. The method also moves every pivot X to its column and
            // returns the column of each object.
            var selectedSet = new HashSet<IGH_DocumentObject>(selected);
            var inDegree = new Dictionary<IGH_DocumentObject, int>();

            foreach (var obj in selected)
            {
                // The variable counts outgoing wires to selected objects, one per wire. GetParents
                // also yields one entry per wire, so the decrements below balance duplicate wires
                // exactly.
                inDegree[obj] = GetChildren(obj, selectedSet).Count;
            }

            var longestPath = new Dictionary<IGH_DocumentObject, int>();
            var queue = new Queue<IGH_DocumentObject>();

            foreach (var obj in selected)
            {
                // Objects with no selected children, including unconnected ones, start the walk at
                // distance 0.
                if (inDegree[obj] == 0)
                {
                    queue.Enqueue(obj);
                    longestPath[obj] = 0;
                }
            }

            // A parent is queued only after all its children have been processed, so its distance
            // is the longest path, not the first one found. With A→B→C and A→C: C is 0, B is 1 and
            // A is 2, not 1.
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                foreach (var parent in GetParents(current, selectedSet))
                {
                    inDegree[parent]--;

                    int candidateLevel = longestPath[current] + 1;
                    if (!longestPath.ContainsKey(parent) || candidateLevel > longestPath[parent])
                        longestPath[parent] = candidateLevel;

                    if (inDegree[parent] == 0)
                        queue.Enqueue(parent);
                }
            }

            // Objects on a wire cycle never reach zero and get no distance from the walk; they
            // receive maxLevel and so land in column 0.
            int maxLevel = longestPath.Values.DefaultIfEmpty(0).Max();
            foreach (var obj in selected)
            {
                if (!longestPath.ContainsKey(obj))
                    longestPath[obj] = maxLevel;
            }

            // Flipping puts the farthest-upstream objects on the left. For the chain A→B→C with
            // maxLevel 2, A goes to column 0, B to 1 and C to 2; an unconnected object has
            // distance 0 and lands in the last column.
            var layerMap = new Dictionary<IGH_DocumentObject, int>();
            foreach (var kvp in longestPath)
                layerMap[kvp.Key] = maxLevel - kvp.Value;

            // Each column is as wide as its widest object, so no object overlaps the next column.
            var maxComponentWidthPerLayer = new Dictionary<int, float>();
            foreach (var kvp in layerMap)
            {
                float compWidth = kvp.Key.Attributes.Bounds.Width;
                int layer = kvp.Value;
                if (!maxComponentWidthPerLayer.ContainsKey(layer) || compWidth > maxComponentWidthPerLayer[layer])
                    maxComponentWidthPerLayer[layer] = compWidth;
            }

            int maxLayerDepth = layerMap.Values.DefaultIfEmpty(0).Max();
            var layerXPositions = new Dictionary<int, float>();
            float currentX = 0f;
            // Each column starts after the previous one's width plus LevelSpacing. Columns of
            // width 100, 80 and 60 start at 0, 150 and 280.
            for (int i = 0; i <= maxLayerDepth; i++)
            {
                layerXPositions[i] = currentX;
                float componentWidth = maxComponentWidthPerLayer.ContainsKey(i) ? maxComponentWidthPerLayer[i] : 0f;
                currentX += componentWidth + LevelSpacing;
            }

            float userLeftX = selected.Min(o => o.Attributes.Bounds.Left);
            float userRightX = selected.Max(o => o.Attributes.Bounds.Right);

            if (maxLayerDepth > 0)
            {
                // Span from the first column's X to the right edge of the last column's widest
                // object.
                float fullLayoutWidth = layerXPositions[maxLayerDepth]
                    + (maxComponentWidthPerLayer.ContainsKey(maxLayerDepth) ? maxComponentWidthPerLayer[maxLayerDepth] : 0f);

                float selectionWidth = userRightX - userLeftX;

                // A selection wider than the layout centres it: a selection from 100 to 700 (width
                // 600) with a layout 400 wide gives an offset of 100 + 100 = 200. Otherwise the
                // layout starts at the selection's left edge and may extend past its right edge.
                if (selectionWidth > fullLayoutWidth)
                {
                    float xOffset = userLeftX + (selectionWidth - fullLayoutWidth) / 2f;
                    for (int i = 0; i <= maxLayerDepth; i++)
                        layerXPositions[i] += xOffset;
                }
                else
                {
                    float xOffset = userLeftX;
                    for (int i = 0; i <= maxLayerDepth; i++)
                        layerXPositions[i] += xOffset;
                }
            }
            else
            {
                // With a single column, every pivot X is set to the selection's left edge.
                layerXPositions[0] += userLeftX;
            }

            foreach (var obj in selected)
            {
                int layer = layerMap[obj];
                var pivot = obj.Attributes.Pivot;
                float newX = layerXPositions[layer];

                // Moves under 0.1 are skipped so unchanged objects add no undo action; Y is left
                // as it was.
                if (Math.Abs(newX - pivot.X) >= 0.1f)
                {
                    // The action is created before the pivot changes, here and in every later
                    // phase, so that undo returns to the earlier position.
                    undoRecord.AddAction(new GH_PivotAction(obj));
                    obj.Attributes.Pivot = new System.Drawing.PointF(newX, pivot.Y);
                    obj.Attributes.ExpireLayout();
                    obj.Attributes.PerformLayout();
                }
            }

            return layerMap;
        }

        // ==================== Phase 3: Crossing Minimization ====================

        static void MedianCrossingMinimization(
            List<IGH_DocumentObject> selected,
            Dictionary<IGH_DocumentObject, int> layerMap,
            GH_UndoRecord undoRecord)
        {
            if (selected.Count == 0) return;

            // The method reduces wire crossings by reordering each column around the median
            // position of its wired neighbours in the adjacent column, over several alternating
            // sweeps.
            var selectedSet = new HashSet<IGH_DocumentObject>(selected);
            int maxLayer = layerMap.Values.DefaultIfEmpty(0).Max();

            var layers = new List<IGH_DocumentObject>[maxLayer + 1];
            for (int i = 0; i <= maxLayer; i++)
                layers[i] = new List<IGH_DocumentObject>();

            foreach (var obj in selected)
                layers[layerMap[obj]].Add(obj);

            // Sweeps begin from the current top-to-bottom order, so an arrangement with no
            // crossings tends to survive.
            for (int i = 0; i <= maxLayer; i++)
                layers[i].Sort((a, b) => a.Attributes.Pivot.Y.CompareTo(b.Attributes.Pivot.Y));

            for (int sweep = 0; sweep < CrossingMinimizationSweeps; sweep++)
            {
                // Even sweeps order each column by its parents in the column to its left; odd
                // sweeps order it by its children in the column to its right. Each step uses the
                // neighbour column as already reordered in this sweep.
                if (sweep % 2 == 0)
                {
                    for (int i = 1; i <= maxLayer; i++)
                        ReorderLayerByMedian(layers[i], layers[i - 1], selectedSet, true);
                }
                else
                {
                    for (int i = maxLayer - 1; i >= 0; i--)
                        ReorderLayerByMedian(layers[i], layers[i + 1], selectedSet, false);
                }
            }

            // The chosen order is stored in Pivot.Y, spaced 1000 apart, only so the next phase can
            // recover it by sorting on Y. These interim values are not meant as final positions;
            // the move is recorded so that undo goes back past it.
            for (int layer = 0; layer <= maxLayer; layer++)
            {
                for (int pos = 0; pos < layers[layer].Count; pos++)
                {
                    var obj = layers[layer][pos];
                    undoRecord.AddAction(new GH_PivotAction(obj));
                    var pivot = obj.Attributes.Pivot;
                    obj.Attributes.Pivot = new System.Drawing.PointF(pivot.X, pos * 1000f);
                    obj.Attributes.ExpireLayout();
                    obj.Attributes.PerformLayout();
                }
            }
        }

        /// <summary>
        /// Sorts layer in place by the median index of each object's wired neighbours in
        /// fixedLayer; fixedLayer itself is not changed.
        /// </summary>
        static void ReorderLayerByMedian(
            List<IGH_DocumentObject> layer,
            List<IGH_DocumentObject> fixedLayer,
            HashSet<IGH_DocumentObject> selectedSet,
            bool parentSide)
        {
            if (layer.Count < 2) return;

            // Maps each fixed-column object to its index there, used as the coordinate for
            // medians.
            var fixedPos = new Dictionary<IGH_DocumentObject, int>();
            for (int i = 0; i < fixedLayer.Count; i++)
                fixedPos[fixedLayer[i]] = i;

            var medians = new Dictionary<IGH_DocumentObject, float>();
            foreach (var obj in layer)
            {
                var neighbors = parentSide ? GetParents(obj, selectedSet) : GetChildren(obj, selectedSet);
                var positions = new List<int>();
                // Neighbours outside the fixed column, such as wires spanning several columns, are
                // ignored; a neighbour reached by two wires counts twice.
                foreach (var n in neighbors)
                    if (fixedPos.ContainsKey(n))
                        positions.Add(fixedPos[n]);

                if (positions.Count > 0)
                {
                    positions.Sort();
                    // An odd count takes the middle value; an even count averages the two middle
                    // values. For example, [0,2,5] gives 2 and [1,4] gives 2.5.
                    int mid = positions.Count / 2;
                    medians[obj] = positions.Count % 2 == 1
                        ? positions[mid]
                        : (positions[mid - 1] + positions[mid]) / 2f;
                }
                else
                {
                    // Without neighbours in the fixed column, the object keys on its current
                    // index, so it roughly keeps its slot. IndexOf runs before the sort below, so
                    // it reads the old order.
                    medians[obj] = layer.IndexOf(obj);
                }
            }

            layer.Sort((a, b) =>
            {
                int cmp = medians[a].CompareTo(medians[b]);
                // List.Sort is not stable, so ties break on Pivot.Y. That value is not rewritten
                // during the sweeps, so ties fall back to each object's height before this phase.
                return cmp != 0 ? cmp : a.Attributes.Pivot.Y.CompareTo(b.Attributes.Pivot.Y);
            });
        }

        // ==================== Phase 4: Block Alignment & Compaction ====================

        static void BrandesKopfPosition(
            List<IGH_DocumentObject> selected,
            Dictionary<IGH_DocumentObject, int> layerMap,
            GH_UndoRecord undoRecord,
            float originalCenterY)
        {
            if (selected.Count == 0) return;

            // Final heights are the median of four compactions, one for each combination of
            // neighbour side and scan direction. They are then rebased on the original centre and
            // applied by moving each pivot.
            var selectedSet = new HashSet<IGH_DocumentObject>(selected);
            int maxLayer = layerMap.Values.DefaultIfEmpty(0).Max();

            var layers = new List<IGH_DocumentObject>[maxLayer + 1];
            for (int i = 0; i <= maxLayer; i++) layers[i] = new List<IGH_DocumentObject>();

            foreach (var obj in selected) layers[layerMap[obj]].Add(obj);
            // Sorting on Pivot.Y recovers the order stored by the previous phase at 1000-unit
            // steps.
            for (int i = 0; i <= maxLayer; i++)
                layers[i].Sort((a, b) => a.Attributes.Pivot.Y.CompareTo(b.Attributes.Pivot.Y));

            // Index within its column, which is what neighbour positions and block alignment refer
            // to.
            var posInLayer = new Dictionary<IGH_DocumentObject, int>();
            for (int l = 0; l <= maxLayer; l++)
                for (int i = 0; i < layers[l].Count; i++)
                    posInLayer[layers[l][i]] = i;

            var upperNeighborPositions = BuildNeighborPositions(layers, layerMap, posInLayer, selectedSet, true);
            var lowerNeighborPositions = BuildNeighborPositions(layers, layerMap, posInLayer, selectedSet, false);

            // The runs differ in whether blocks follow parents or children and whether each column
            // is scanned from its top or its bottom; each run returns a centre height for every
            // object.
            var posUL = AlignAndCompact(layers, posInLayer, upperNeighborPositions, leftToRight: true, topToBottom: true);
            var posUR = AlignAndCompact(layers, posInLayer, upperNeighborPositions, leftToRight: true, topToBottom: false);
            var posDL = AlignAndCompact(layers, posInLayer, lowerNeighborPositions, leftToRight: false, topToBottom: true);
            var posDR = AlignAndCompact(layers, posInLayer, lowerNeighborPositions, leftToRight: false, topToBottom: false);

            var finalY = new Dictionary<IGH_DocumentObject, float>();
            foreach (var obj in selected)
            {
                float[] vals = { posUL[obj], posUR[obj], posDL[obj], posDR[obj] };
                Array.Sort(vals);
                // The average of the two middle values of the four. For 10, 40, 50 and 90 the
                // result is 45, so one extreme run cannot drag an object far.
                finalY[obj] = (vals[1] + vals[2]) / 2f;
            }

            // Re-center: shift all positions so mean = original center
            float meanY = selected.Average(o => finalY[o]);
            // Compaction starts at 0, so the mean is shifted to originalCenterY to put the result
            // back where the selection was.
            float shift = originalCenterY - meanY;
            foreach (var obj in selected) finalY[obj] += shift;

            foreach (var obj in selected)
            {
                undoRecord.AddAction(new GH_PivotAction(obj));
                // finalY is a bounds centre, so the pivot moves by the centre difference, which
                // keeps the pivot's offset from its bounds unchanged.
                float currentCenterY = obj.Attributes.Bounds.Top + obj.Attributes.Bounds.Height / 2;
                float delta = finalY[obj] - currentCenterY;
                var pivot = obj.Attributes.Pivot;
                obj.Attributes.Pivot = new System.Drawing.PointF(pivot.X, pivot.Y + delta);
                obj.Attributes.ExpireLayout();
                obj.Attributes.PerformLayout();
            }
        }

        static Dictionary<IGH_DocumentObject, List<int>> BuildNeighborPositions(
            List<IGH_DocumentObject>[] layers,
            Dictionary<IGH_DocumentObject, int> layerMap,
            Dictionary<IGH_DocumentObject, int> posInLayer,
            HashSet<IGH_DocumentObject> selectedSet,
            bool upper)
        {
            // For each object, the sorted column indices of its neighbours exactly one column
            // away: to the left for upper, to the right otherwise. Longer wires are ignored, and a
            // neighbour reached by several wires appears once per wire.
            var result = new Dictionary<IGH_DocumentObject, List<int>>();
            for (int l = 0; l < layers.Length; l++)
            {
                foreach (var obj in layers[l])
                {
                    var neighbors = upper ? GetParents(obj, selectedSet) : GetChildren(obj, selectedSet);
                    var positions = new List<int>();
                    foreach (var n in neighbors)
                        if (layerMap[n] == layerMap[obj] + (upper ? -1 : 1))
                            positions.Add(posInLayer[n]);
                    positions.Sort();
                    result[obj] = positions;
                }
            }
            return result;
        }

        static Dictionary<IGH_DocumentObject, float> AlignAndCompact(
            List<IGH_DocumentObject>[] layers,
            Dictionary<IGH_DocumentObject, int> posInLayer,
            Dictionary<IGH_DocumentObject, List<int>> neighborPositions,
            bool leftToRight,
            bool topToBottom)
        {
            // maxLayer holds the highest column index, not the count.
            int maxLayer = layers.Length - 1;
            // root links each object to the object it was aligned with in the adjacent column;
            // everything starts as a block of its own.
            var root = new Dictionary<IGH_DocumentObject, IGH_DocumentObject>();
            var align = new Dictionary<IGH_DocumentObject, IGH_DocumentObject>();

            foreach (var layer in layers)
                foreach (var obj in layer) { root[obj] = obj; align[obj] = obj; }

            // Left-to-right starts at column 1 because column 0 has no left neighbour; the other
            // direction starts at maxLayer - 1. With one column neither loop runs, and every
            // object stays alone.
            int startLayer = leftToRight ? 1 : maxLayer - 1;
            int endLayer = leftToRight ? maxLayer : 0;
            int step = leftToRight ? 1 : -1;

            for (int l = startLayer; leftToRight ? l <= endLayer : l >= endLayer; l += step)
            {
                var layer = layers[l];
                // minAllowed holds the neighbour index of the last alignment made in this column.
                // Each new alignment must lie strictly beyond it, so no two aligned pairs cross.
                int minAllowed = topToBottom ? -1 : int.MaxValue;
                int startIdx = topToBottom ? 0 : layer.Count - 1;
                int endIdx = topToBottom ? layer.Count - 1 : 0;
                int idxStep = topToBottom ? 1 : -1;

                for (int vi = startIdx; topToBottom ? vi <= endIdx : vi >= endIdx; vi += idxStep)
                {
                    var v = layer[vi];
                    var adjPositions = neighborPositions[v];
                    if (adjPositions.Count == 0) continue;

                    // A top-to-bottom scan takes the lower median and the reverse scan takes the
                    // upper one. For [2,5] these are 2 and 5; for an odd count both give the
                    // middle.
                    int medianIdx = adjPositions[topToBottom ? (adjPositions.Count - 1) / 2 : adjPositions.Count / 2];
                    int adjLayerIdx = leftToRight ? l - 1 : l + 1;

                    if (medianIdx < 0 || medianIdx >= layers[adjLayerIdx].Count) continue;

                    var neighbor = layers[adjLayerIdx][medianIdx];
                    // After aligning to index 3 in a top-to-bottom scan, a later object here can
                    // only align to index 4 or higher.
                    bool canMerge = topToBottom ? medianIdx > minAllowed : medianIdx < minAllowed;
                    if (canMerge && root[v] == v)
                    {
                        align[neighbor] = v;
                        // v joins the neighbour's block. The neighbour's column was processed
                        // earlier in this run, so links always point back toward the starting
                        // column.
                        root[v] = root[neighbor];
                        minAllowed = medianIdx;
                    }
                }
            }

            var blocks = new Dictionary<IGH_DocumentObject, List<IGH_DocumentObject>>();
            // Each link is replaced by its block's final root, so later lookups need a single
            // step.
            foreach (var layer in layers)
                foreach (var obj in layer)
                {
                    var r = FindRoot(obj, root);
                    root[obj] = r;
                    if (!blocks.ContainsKey(r)) blocks[r] = new List<IGH_DocumentObject>();
                    blocks[r].Add(obj);
                }

            var y = new Dictionary<IGH_DocumentObject, float>();
            var shift = new Dictionary<IGH_DocumentObject, float>();

            // Columns are stacked from 0 downward. The first member of a block to be placed fixes
            // that block's height, and later members start no higher than it. If a block's root
            // sits at 100 and the next free slot in its column is 140, the member goes to 140; if
            // the slot is 0, it goes to 100.
            for (int l = 0; l <= maxLayer; l++)
            {
                var layer = layers[l];
                float currentY = 0f;
                for (int i = 0; i < layer.Count; i++)
                {
                    var obj = layer[i];
                    var r = root[obj];
                    if (shift.ContainsKey(r))
                        y[obj] = Math.Max(shift[r], currentY);
                    else
                    {
                        y[obj] = currentY;
                        shift[r] = currentY;
                    }
                    // The next object starts below this one's height plus padding, so objects in a
                    // column never overlap in this layout.
                    currentY = y[obj] + obj.Attributes.Bounds.Height + VerticalPadding;
                }
            }

            // Move objects toward their block's position as far as the next object in the layer allows
            for (int l = 0; l <= maxLayer; l++)
            {
                var layer = layers[l];
                for (int i = 0; i < layer.Count; i++)
                {
                    var obj = layer[i];
                    var r = root[obj];
                    if (shift.ContainsKey(r))
                    {
                        float shiftAmount = shift[r];
                        if (shiftAmount > y[obj])
                        {
                            float maxShift = float.MaxValue;
                            if (i + 1 < layer.Count)
                            {
                                float nextObjY = y[layer[i + 1]];
                                float requiredY = y[obj] + obj.Attributes.Bounds.Height + VerticalPadding;
                                maxShift = Math.Max(0f, nextObjY - requiredY);
                            }

                            float actualShift = Math.Min(shiftAmount - y[obj], maxShift);
                            if (actualShift > 0f)
                                y[obj] += actualShift;
                        }
                    }
                }
            }

            var result = new Dictionary<IGH_DocumentObject, float>();
            // Returns bounds centres in the run's own coordinates, starting near 0, which the
            // caller rebases.
            foreach (var obj in y.Keys) result[obj] = y[obj] + obj.Attributes.Bounds.Height / 2;
            return result;
        }

        /// <summary>
        /// Follows root links until reaching an object that is its own root. Links point only into
        /// columns processed earlier, so the loop ends.
        /// </summary>
        static IGH_DocumentObject FindRoot(IGH_DocumentObject v, Dictionary<IGH_DocumentObject, IGH_DocumentObject> root)
        {
            while (root[v] != v) v = root[v];
            return v;
        }

        // ==================== Phase 5: Vertical Spacing Enforcement ====================

        static void EnforceVerticalSpacing(
            List<IGH_DocumentObject> selected,
            Dictionary<IGH_DocumentObject, int> layerMap,
            GH_UndoRecord undoRecord)
        {
            // Columns are rebuilt from the layer map and sorted by their final top edges.
            int maxLayer = layerMap.Values.DefaultIfEmpty(0).Max();
            var layers = new List<IGH_DocumentObject>[maxLayer + 1];
            for (int i = 0; i <= maxLayer; i++) layers[i] = new List<IGH_DocumentObject>();
            foreach (var obj in selected) layers[layerMap[obj]].Add(obj);

            for (int l = 0; l <= maxLayer; l++)
            {
                var layer = layers[l];
                if (layer.Count < 2) continue;
                layer.Sort((a, b) => a.Attributes.Bounds.Top.CompareTo(b.Attributes.Bounds.Top));

                for (int i = 1; i < layer.Count; i++)
                {
                    var prev = layer[i - 1];
                    var curr = layer[i];
                    float gap = curr.Attributes.Bounds.Top - prev.Attributes.Bounds.Bottom;
                    // A pair closer than VerticalPadding pushes the lower object down. For
                    // example, a previous bottom of 100 and a top of 110 give a push of 10; an
                    // overlap with a gap of -30 gives a push of 50. Updated bounds are read for
                    // the next pair, so pushes carry down the column.
                    if (gap < VerticalPadding)
                    {
                        float shiftY = VerticalPadding - gap;
                        undoRecord.AddAction(new GH_PivotAction(curr));
                        var pivot = curr.Attributes.Pivot;
                        curr.Attributes.Pivot = new System.Drawing.PointF(pivot.X, pivot.Y + shiftY);
                        curr.Attributes.ExpireLayout();
                        curr.Attributes.PerformLayout();
                    }
                }
            }
        }

        // ==================== Phase 6: Connection Param Alignment ====================

        static void AlignConnectionParams(List<IGH_DocumentObject> selected, GH_UndoRecord undoRecord)
        {
            // Only standalone params in the selection move; the components set the heights they
            // follow.
            var selectedSet = new HashSet<IGH_DocumentObject>(selected);

            // Components are handled from rightmost to leftmost. Later moves overwrite earlier
            // ones, so a param wired to ports of several components ends at the port handled last.
            var components = selected.OfType<IGH_Component>()
                .OrderByDescending(c => c.Attributes.Pivot.X)
                .ToList();

            foreach (var comp in components)
            {
                foreach (var input in comp.Params.Input)
                    AlignStandaloneParams(input, selectedSet, undoRecord);
                foreach (var output in comp.Params.Output)
                    AlignStandaloneParams(output, selectedSet, undoRecord);
            }
        }

        static void AlignStandaloneParams(
            IGH_Param port,
            HashSet<IGH_DocumentObject> selectedSet,
            GH_UndoRecord undoRecord)
        {
            // The port's pivot Y is the height the wired standalone param is centred on.
            float portCenterY = port.Attributes.Pivot.Y;

            foreach (var source in port.Sources)
            {
                // Only standalone selected params move; params owned by a component, and
                // unselected ones, are skipped.
                if (source.Kind != GH_ParamKind.floating) continue;
                if (!selectedSet.Contains(source)) continue;

                var sourcePivot = source.Attributes.Pivot;
                var sourceBounds = source.Attributes.Bounds;
                var sourceCenter = new System.Drawing.PointF(
                    sourceBounds.Left + sourceBounds.Width / 2,
                    sourceBounds.Top + sourceBounds.Height / 2);

                // Offset of the pivot from the bounds centre, kept so the centre lands on the port
                // height. With a pivot at 205, a centre at 200 and a port at 300, the new pivot is
                // 305. Offsets under 1 are treated as 0.
                float desiredPivotDistance = sourcePivot.Y - sourceCenter.Y;
                if (Math.Abs(desiredPivotDistance) < 1f) desiredPivotDistance = 0f;

                float newPivotY = portCenterY + desiredPivotDistance;
                // Moves under 0.1 are skipped so unchanged params add no undo action.
                if (Math.Abs(newPivotY - sourcePivot.Y) >= 0.1f)
                {
                    undoRecord.AddAction(new GH_PivotAction(source));
                    source.Attributes.Pivot = new System.Drawing.PointF(sourcePivot.X, newPivotY);
                    source.Attributes.ExpireLayout();
                    source.Attributes.PerformLayout();
                }
            }

            foreach (var recipient in port.Recipients)
            {
                // Downstream params are handled the same way as sources above.
                if (recipient.Kind != GH_ParamKind.floating) continue;
                if (!selectedSet.Contains(recipient)) continue;

                var recipPivot = recipient.Attributes.Pivot;
                var recipBounds = recipient.Attributes.Bounds;
                var recipCenter = new System.Drawing.PointF(
                    recipBounds.Left + recipBounds.Width / 2,
                    recipBounds.Top + recipBounds.Height / 2);

                float desiredPivotDistance = recipPivot.Y - recipCenter.Y;
                if (Math.Abs(desiredPivotDistance) < 1f) desiredPivotDistance = 0f;

                float newPivotY = portCenterY + desiredPivotDistance;
                if (Math.Abs(newPivotY - recipPivot.Y) >= 0.1f)
                {
                    undoRecord.AddAction(new GH_PivotAction(recipient));
                    recipient.Attributes.Pivot = new System.Drawing.PointF(recipPivot.X, newPivotY);
                    recipient.Attributes.ExpireLayout();
                    recipient.Attributes.PerformLayout();
                }
            }
        }

        // ==================== Network Helpers ====================

        static List<IGH_DocumentObject> GetParents(IGH_DocumentObject obj, HashSet<IGH_DocumentObject> selectedSet)
        {
            // Upstream neighbours among the selection. A component combines the sources of all its
            // inputs, and there is one entry per wire, so duplicates are kept.
            var result = new List<IGH_DocumentObject>();

            if (obj is IGH_Component comp)
            {
                foreach (var input in comp.Params.Input)
                    foreach (var source in input.Sources)
                    {
                        // A source param owned by a component is mapped to that component, which
                        // is the object that appears in the selection set.
                        var topLevel = GetTopLevel(source);
                        if (topLevel != null && selectedSet.Contains(topLevel))
                            result.Add(topLevel);
                    }
            }
            else if (obj is IGH_Param param)
            {
                foreach (var source in param.Sources)
                {
                    var topLevel = GetTopLevel(source);
                    if (topLevel != null && selectedSet.Contains(topLevel))
                        result.Add(topLevel);
                }
            }

            return result;
        }

        static List<IGH_DocumentObject> GetChildren(IGH_DocumentObject obj, HashSet<IGH_DocumentObject> selectedSet)
        {
            // Downstream counterpart of GetParents: recipients of a component's outputs, or of a
            // standalone param, one entry per wire.
            var result = new List<IGH_DocumentObject>();

            if (obj is IGH_Component comp)
            {
                foreach (var output in comp.Params.Output)
                    foreach (var recipient in output.Recipients)
                    {
                        var topLevel = GetTopLevel(recipient);
                        if (topLevel != null && selectedSet.Contains(topLevel))
                            result.Add(topLevel);
                    }
            }
            else if (obj is IGH_Param param)
            {
                foreach (var recipient in param.Recipients)
                {
                    var topLevel = GetTopLevel(recipient);
                    if (topLevel != null && selectedSet.Contains(topLevel))
                        result.Add(topLevel);
                }
            }

            return result;
        }

        static IGH_DocumentObject GetTopLevel(IGH_Param param)
        {
            // A standalone param is its own top-level object; a component's param resolves to its
            // owner, and null is returned if no top-level attributes exist.
            if (param.Attributes.IsTopLevel) return param;
            return param.Attributes.GetTopLevel?.DocObject;
        }
    }
}
