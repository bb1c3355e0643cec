/*
 * Builds a graph from ComputerAssignment objects and the GUIDs in their MemberOf property, then
 * returns the root ids adjusted by the cycles found while walking from them. Process runs once per
 * object and grows two dictionaries that CollectMemberIds later reads, so collection belongs after
 * the last Process call. Each remaining root is walked depth-first by GraphTraverser. Its visitor,
 * CollectSubtree, marks cycle members as removed and adds cloned nodes whose ids are put back into
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.Common.Services;
using Ellavan.Common.StateInTimeUpload;

internal sealed class MembershipGraphBuilder : IConfObjectHandler
{
  /// <summary>
  /// Started and stopped around each Process call and never reset, so it sums the build time over
  /// all objects. BuildMemberIds traces that total.
  /// </summary>
  private readonly Stopwatch _dictionariesCreationStopwatch;
  /// <summary>
  /// Object nodes that no newly added object has yet listed in its MemberOf; traversal starts from
  /// each of these.
  /// </summary>
  private readonly Dictionary<Guid, MembershipNode> _rootNodes = new Dictionary<Guid, MembershipNode>();
  /// <summary>
  /// Every node seen so far, one per GUID, whether it came from an object or only from a MemberOf
  /// value.
  /// </summary>
  private readonly Dictionary<Guid, MembershipNode> _computerNodes = new Dictionary<Guid, MembershipNode>(); 
  public MembershipGraphBuilder()
  {
    _dictionariesCreationStopwatch = new Stopwatch();
  }

  /// <summary>
  /// Times BuildMemberIds and traces the elapsed milliseconds and minutes before returning its set.
  /// </summary>
  public IEnumerable<Guid> CollectMemberIds()
  {
    var stopwatch = new Stopwatch();
    stopwatch.Start();
    var result = BuildMemberIds();
    stopwatch.Stop();
    Trace.TraceInformation(StringDecoder.GetString(67871753), stopwatch.ElapsedMilliseconds, stopwatch.Elapsed.TotalMinutes);
    return result;
  }

  private IEnumerable<Guid> BuildMemberIds()
  {
    var result = new HashSet<Guid>();
    Trace.TraceInformation("Dictionaries generation started  (elapsed: {0} ms ({1} min))", _dictionariesCreationStopwatch.ElapsedMilliseconds, _dictionariesCreationStopwatch.Elapsed.TotalMinutes);
    var copiedNodes = new List<MembershipNode>();
    var removedIds = new List<Guid>();
    // Each root id goes straight into the result. The traversal only fills removedIds and
    // copiedNodes.
    foreach (var rootComputerNode in _rootNodes)
    {
      result.Add(rootComputerNode.Key);
      GraphTraverser.Traverse(rootComputerNode.Value, (node, path) => CollectSubtree(node, path, removedIds, copiedNodes));
    }

    // Removals run before additions, so an id that was both removed and copied ends up in the
    // result.
    foreach (var removedId in removedIds)
    {
      result.Remove(removedId);
    }

    foreach (var copiedNode in copiedNodes)
    {
      result.Add(copiedNode.GetId());
    }

    return result;
  }

  public void Process(IConfRepObject confRepObject)
  {
    _dictionariesCreationStopwatch.Start();
    ConstructMembershipTree(confRepObject);
    _dictionariesCreationStopwatch.Stop();
  }

  private void ConstructMembershipTree(IConfRepObject confRepObject)
  {
    if (!confRepObject.ObjectType.Equals("ComputerAssignment", StringComparison.OrdinalIgnoreCase))
    {
      return;
    }

    var memberOfPropertyValue = confRepObject.MetaInformation
      .FirstOrDefault(property => string.Equals(property.ObjectProperty.ObjectOriginalPropertyName, "MemberOf", StringComparison.OrdinalIgnoreCase));
    IEnumerable<Guid> objectGuids;
    
    // A missing or empty MemberOf gives no edges, but the object still gets its node below.
    if (memberOfPropertyValue == null || string.IsNullOrEmpty(memberOfPropertyValue.Value))
    {
      objectGuids = new List<Guid>();
    }
    else
    {
      objectGuids = MemberExtendedParser.ParseObjectGuids(memberOfPropertyValue.Value);
    }


    // root becomes true when the object's node already existed, either as an earlier MemberOf
    // target or from a repeated object. Such a node is not added to _rootNodes here.
    var root = false;
    MembershipNode rootNode;
    if (!_computerNodes.TryGetValue(new Guid(confRepObject.ObjectGUID), out rootNode))
    {
      rootNode = new MembershipNode();
      rootNode.SetId(new Guid(confRepObject.ObjectGUID));

      _computerNodes.Add(rootNode.GetId(), rootNode);
      _rootNodes.Add(rootNode.GetId(), rootNode);
    }
    else
    {
      root = true;
    }

    // Each listed GUID becomes a child of this object's node. Children is a list, so a repeated
    // GUID adds the child twice, while the parents set keeps one entry.
    foreach (var guid in objectGuids)
    {
      MembershipNode holderNode;
      if (!_computerNodes.TryGetValue(guid, out holderNode))
      {
        holderNode = new MembershipNode();
        holderNode.SetId(guid);
        _computerNodes.Add(holderNode.GetId(), holderNode);
      }
      holderNode.GetParents().Add(rootNode);
      rootNode.GetChildren().Add(holderNode);

      // A target that was itself a root stops being one, but only if this object's node was new
      // and the GUID is not its own. Example: G processed earlier, then new X with MemberOf [G],
      // so G leaves _rootNodes.
      if(_rootNodes.TryGetValue(guid, out holderNode))
      {
        if (holderNode.GetId() != rootNode.GetId())
        {
          if (!root)
          {
            _rootNodes.Remove(guid);
          }
        }
      }
    }
  }

  /// <summary>
  /// Runs for each visited child. If the child's id is already on path, the nodes from that match
  /// to the path's end form a cycle. Example: path [A, B, C] with child A gives subtree [A, B, C]
  /// and removedIds B, C, then A. A self-loop yields one node and no match yields none, so neither
  /// records anything.
  /// </summary>
  private static void CollectSubtree(MembershipNode node, IEnumerable<MembershipNode> path, List<Guid> removedIds, List<MembershipNode> copiedNodes)
  {
    var subtree = new List<MembershipNode>();
    var found = false;
    var startIds = new List<Guid>();
    foreach (var pathNode in path)
    {
      if (found)
      {
        subtree.Add(pathNode);
        removedIds.Add(pathNode.GetId());
      }
      else if (pathNode.GetId() == node.GetId())
      {
        found = true;
        subtree.Add(pathNode);
        startIds.Add(pathNode.GetId());
      }
    }

    if (subtree.Count > 1)
    {
      removedIds.AddRange(startIds);
      // One pass per cycle member. Each pass clones the first two entries, keeps the second clone
      // with its parents cleared, and then shifts the list with ShiftLeft.
      for (var i = 0; i < subtree.Count; i++)
      {
        var parentCopy = subtree[0].Clone();
        var childCopy = subtree[1].Clone();
        parentCopy.GetChildren().Remove(childCopy);
        childCopy.GetParents().Clear();
        subtree = subtree.ShiftLeft(1);
        copiedNodes.Add(childCopy);
      }
    }
  }

  /// <summary>
  /// Identified by its GUID alone: Equals and GetHashCode use only the id, so the parents set and
  /// List.Remove match nodes, clones included, by id.
  /// </summary>
  private sealed class MembershipNode : ICloneable<MembershipNode>
  {
    private Guid _currentNode;
    private readonly List<MembershipNode> _children = new List<MembershipNode>();
    private readonly HashSet<MembershipNode> _parents = new HashSet<MembershipNode>();

    public MembershipNode()
    {

    }

    public Guid GetId()
    {
      return _currentNode;
    }

    public void SetId(Guid id)
    {
      _currentNode = id;
    }

    public List<MembershipNode> GetChildren()
    {
      return _children;
    }

    public HashSet<MembershipNode> GetParents()
    {
      return _parents;
    }

    /// <summary>
    /// Shallow copy: the clone gets new child and parent collections that hold the same node
    /// references, so editing a clone's collections leaves the original's unchanged.
    /// </summary>
    public MembershipNode Clone()
    {
      var cloned = new MembershipNode();
      cloned.SetId(GetId());
      cloned.GetChildren().AddRange(GetChildren());
      GetParents().ForEach<MembershipNode>(p => cloned.GetParents().Add(p));

      return cloned;
    }

    public override bool Equals(object obj)
    {
      return IsSameNode((MembershipNode)obj);
    }

    public bool IsSameNode(MembershipNode node)
    {
      return GetId() == node.GetId();
    }

    public override int GetHashCode()
    {
      return (GetId()).GetHashCode();
    }
  }

  private sealed class GraphTraverser
  {
    /// <summary>
    /// The start node is passed to the visitor with an empty path before the recursive walk begins.
    /// </summary>
    public static void Traverse(MembershipNode node, Action<MembershipNode, IEnumerable<MembershipNode>> visitor)
    {
      var visited = new HashSet<Guid>();
      var path = new List<MembershipNode>();
      visitor(node, path);
      Traverse(node, visitor, visited, path);
    }

    /// <summary>
    /// The visitor sees every child, even one already on the path, and nodePath ends at the current
    /// node. Recursion is skipped for ids in pathVisited, which stops cycles from looping.
    /// </summary>
    private static void Traverse(MembershipNode node, Action<MembershipNode, IEnumerable<MembershipNode>> visitor, ICollection<Guid> visited, IEnumerable<MembershipNode> path)
    {
      var pathVisited = new HashSet<Guid>(visited) { node.GetId() };
      // visited is the caller's pathVisited, so adding this id there makes the caller skip
      // recursing into a later child with the same id.
      visited.Add(node.GetId());
      var nodePath = new List<MembershipNode>(path) { node };
      foreach (var child in node.GetChildren())
      {
        visitor(child, nodePath);
        if (!pathVisited.Contains(child.GetId()))
        {
          Traverse(child, visitor, pathVisited, nodePath);
        }
      }
    }
  }
}
