/*
 * Keeps each document's groups ordered so containing and larger groups precede the groups nested
 * in them. Enable hooks document-server and active-canvas events and subscribes the current
 * document. Subscribed documents are re-sorted at solution end, when groups are added, and on
 * canvas mouse-up. SortGroups orders groups by nesting depth and area, then moves them to the end
 * of the object list, either through reflection or by removing and re-adding them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;

namespace Bedrock.GroupZSort;

public static class GroupZSortManager
{
  private static readonly HashSet<GH_Document> _subscribedDocuments = new HashSet<GH_Document>();
  private static bool _active;
  /// <summary>
  /// True only while SortGroups is moving groups, so events raised by its own edits do not start
  /// another sort.
  /// </summary>
  private static bool _sorting;

  public static void Enable()
  {
    if (_active) return;
    _active = true;

    Grasshopper.Instances.DocumentServer.DocumentAdded += OnDocumentAdded;
    Grasshopper.Instances.DocumentServer.DocumentRemoved += OnDocumentRemoved;

    var canvas = Grasshopper.Instances.ActiveCanvas;
    if (canvas is not null)
      canvas.MouseUp += OnCanvasMouseUp;

    var doc = canvas?.Document;
    if (doc is not null)
      Subscribe(doc);
  }

  public static void Disable()
  {
    if (!_active) return;
    _active = false;

    Grasshopper.Instances.DocumentServer.DocumentAdded -= OnDocumentAdded;
    Grasshopper.Instances.DocumentServer.DocumentRemoved -= OnDocumentRemoved;

    var canvas = Grasshopper.Instances.ActiveCanvas;
    if (canvas is not null)
      canvas.MouseUp -= OnCanvasMouseUp;

    UnsubscribeAll();
  }

  private static void OnDocumentAdded(GH_DocumentServer sender, GH_Document doc)
  {
    if (doc is not null && _active)
      Subscribe(doc);
  }

  private static void OnDocumentRemoved(GH_DocumentServer sender, GH_Document doc)
  {
    if (doc is not null)
      Unsubscribe(doc);
  }

  private static void Subscribe(GH_Document doc)
  {
    // Add returns false for an already-tracked document, so handlers are never attached twice; a
    // newly tracked document is sorted at once.
    if (!_subscribedDocuments.Add(doc)) return;
    doc.SolutionEnd += OnSolutionEnd;
    doc.ObjectsAdded += OnObjectsAdded;
    SortGroups(doc);
  }

  private static void Unsubscribe(GH_Document doc)
  {
    if (!_subscribedDocuments.Remove(doc)) return;
    doc.SolutionEnd -= OnSolutionEnd;
    doc.ObjectsAdded -= OnObjectsAdded;
  }

  private static void UnsubscribeAll()
  {
    foreach (var doc in _subscribedDocuments)
    {
      doc.SolutionEnd -= OnSolutionEnd;
      doc.ObjectsAdded -= OnObjectsAdded;
    }
    _subscribedDocuments.Clear();
  }

  private static void OnSolutionEnd(object sender, GH_SolutionEventArgs e)
  {
    if (sender is GH_Document doc)
      SortGroups(doc);
  }

  private static void OnObjectsAdded(object sender, GH_DocObjectEventArgs e)
  {
    if (_sorting) return;
    // Sorting only when a group is among the added objects skips work for ordinary component
    // drops.
    if (e.ObjectCount > 0 && e.Objects.Any(o => o is GH_Group))
      SortGroups(e.Document);
  }

  private static void OnCanvasMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
  {
    if (sender is Grasshopper.GUI.Canvas.GH_Canvas canvas)
    {
      var doc = canvas.Document;
      if (doc is not null)
        SortGroups(doc);
    }
  }

  public static void SortGroups(GH_Document doc)
  {
    if (doc is null || _sorting) return;

    var current = doc.Objects.OfType<GH_Group>().ToList();
    if (current.Count < 2) return;

    var sorted = ComputeZOrder(current);
    // Leaving the document alone when the order already matches avoids needless edits and redraws
    // on every solution end.
    if (current.SequenceEqual(sorted))
      return;

    _sorting = true;
    try
    {
      // If the in-place move fails, every group is removed and re-added in sorted order with index
      // int.MaxValue.
      if (!TryReorderGroupsInPlace(doc, current, sorted))
      {
        foreach (var g in current)
          doc.RemoveObject(g, false);
        foreach (var g in sorted)
          doc.AddObject(g, false, int.MaxValue);
      }

      var canvas = Grasshopper.Instances.ActiveCanvas;
      if (canvas is null) return;
      canvas.Refresh();
    }
    finally
    {
      _sorting = false;
    }
  }

  private static bool TryReorderGroupsInPlace(GH_Document doc, List<GH_Group> current, List<GH_Group> sorted)
  {
    try
    {
      // Reads the document's private object list; a missing field, a different list type or any
      // exception yields false.
      var field = typeof(GH_Document).GetField("m_objects",
          System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
      if (field is null) return false;
      var list = field.GetValue(doc) as List<IGH_DocumentObject>;
      if (list is null) return false;
      // Removing the groups and appending them in sorted order keeps other objects' relative
      // positions and places all groups after them.
      foreach (var g in current) list.Remove(g);
      foreach (var g in sorted) list.Add(g);
      return true;
    }
    catch { return false; }
  }

  private static float GetArea(GH_Group g)
  {
    // Groups without attributes count as zero area, so they come last among groups of equal depth.
    var bounds = g.Attributes?.Bounds ?? System.Drawing.RectangleF.Empty;
    return bounds.Width * bounds.Height;
  }

  private static List<GH_Group> ComputeZOrder(List<GH_Group> groups)
  {
    // Maps each group listed inside another group to that container; if several groups list it,
    // the last one visited wins.
    var groupIds = new HashSet<Guid>(groups.Select(g => g.InstanceGuid));
    var parentOf = new Dictionary<Guid, Guid>();
    foreach (var group in groups)
    {
      foreach (var objId in group.ObjectIDs)
      {
        if (groupIds.Contains(objId))
          parentOf[objId] = group.InstanceGuid;
      }
    }

    Dictionary<Guid, int> depthCache = new Dictionary<Guid, int>();

    // Depth counts parent links followed upward: for A containing B containing C, the depths are
    // 0, 1 and 2. The visited set ends the walk on cyclic membership.
    int GetDepth(GH_Group g)
    {
      var guid = g.InstanceGuid;
      if (depthCache.TryGetValue(guid, out int cached)) return cached;
      int depth = 0;
      var visited = new HashSet<Guid>();
      var cur = guid;
      while (parentOf.TryGetValue(cur, out var parent) && visited.Add(parent))
      {
        depth++;
        cur = parent;
      }
      depthCache[guid] = depth;
      return depth;
    }

    // Shallower groups come first, and larger areas first within a depth; OrderBy is stable, so
    // ties keep document order.
    return groups
      .OrderBy(g => GetDepth(g))
      .ThenByDescending(g => GetArea(g))
      .ToList();
  }
}
