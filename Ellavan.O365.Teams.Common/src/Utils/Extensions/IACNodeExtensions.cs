/*
 * Extensions for navigating and editing an IACNode tree. Path and name lookups take an IACNodeRead
 * mode that decides whether a missing child yields null, an exception or a newly added child. The
 * file also has removal helpers, a case-insensitive search by node type, and typed attribute
 * reads. Getters without a default go through GetAttributeEx and throw on a missing attribute;
 * those with a default fall back to it instead.
 */
using System;
using System.Text;
using Ellavan.AuditCore;

namespace Ellavan.O365.Teams.Common.Utils.Extensions
{
  public static class IACNodeExtensions
  {
    public static IACNode GetChildNodeByPath(this IACNode node, string childPath, IACNodeRead readMode = IACNodeRead.ReadOnly)
    {
      // A leading or trailing backslash would give an empty segment after Split, so such paths are
      // rejected up front.
      if (childPath[0] == '\\' || childPath[childPath.Length - 1] == '\\')
        throw new ArgumentException("Path contains extra slashes and must not be empty", "childPath");

      // Example: for A\B, A is looked up under node, then B under A; in ReadOnly mode a missing A
      // returns null without looking for B, while CreateIfNotExists adds each missing level.
      foreach (var nodeName in childPath.Split(new[] { '\\' }))
      {
        var childNode = GetChildNode(node, nodeName, readMode);
        if (childNode == null)
          return null;

        node = childNode;
      }

      return node;
    }

    public static IACNode GetChildNode(this IACNode node, string childName, IACNodeRead readMode = IACNodeRead.ReadOnly)
    {
      var child = node.CheckChildByName(childName);

      // Only the two stricter modes act here; any other mode, ReadOnly included, falls through and
      // returns the null child.
      if (child == null)
      {
        if (readMode == IACNodeRead.ReadMandatory)
          throw new Exception("Node " + node.Path + " does not have child node: " + childName);

        if (readMode == IACNodeRead.CreateIfNotExists)
          return node.AddChild(childName);
      }

      return child;
    }

    public static bool RemoveAttributeIfExists(this IACNode node, string attributeName)
    {
      if (node.CheckAttribute(attributeName) != null)
      {
        node.DeleteAttribute(attributeName);
        return true;
      }

      return false;
    }

    public static bool RemoveChildIfExists(this IACNode node, string childName)
    {
      // The looked-up child is disposed when the block ends, whether it was removed or not.
      using (var child = node.CheckChildByName(childName))
      {
        if (child != null)
        {
          node.RemoveChild(child);
          return true;
        }
      }

      return false;
    }

    public static void RemoveAllChildren(this IACNode node)
    {
      // Always removes index 0 and relies on ChildCount dropping after each removal, so an already
      // empty node does nothing.
      while (node.ChildCount > 0)
        node.RemoveChildByIndex(0);
    }

    /// <summary>
    /// Find first child node by type equality
    /// </summary>
    public static bool TryFindChildByType(this IACNode parent, string type, out IACNode child)
    {
      var childCount = parent.GetChildCount();

      // Children are checked in index order, so the lowest-index match is returned.
      for (uint i = 0; i < childCount; ++i)
      {
        var foundChild = parent.GetChildByIndex(i);
        // Ordinal comparison ignoring case, so "User" matches "user".
        if (foundChild.NodeType.Equals(type, StringComparison.OrdinalIgnoreCase))
        {
          child = foundChild;
          return true;
        }
      }

      child = null;
      return false;
    }

    public static string GetStringAttribute(this IACNode node, string name)
    {
      return node.GetAttributeEx(name).GetString();
    }

    public static bool GetBoolAttribute(this IACNode node, string name)
    {
      return node.GetAttributeEx(name).GetBool();
    }

    public static int GetIntAttribute(this IACNode node, string name)
    {
      return node.GetAttributeEx(name).GetInt32();
    }

    public static long GetLongAttribute(this IACNode node, string name)
    {
      return node.GetAttributeEx(name).GetInt64();
    }

    public static Guid GetGuidAttribute(this IACNode node, string name)
    {
      return node.GetAttributeEx(name).GetGuid();
    }

    public static bool GetBoolAttribute(this IACNode node, string name, bool defaultValue)
    {
      // The default is used only when the attribute is absent; a present attribute's own value is
      // returned.
      return node.CheckAttribute(name)?.GetBool() ?? defaultValue;
    }

    public static string GetStringAttribute(this IACNode node, string name, string defaultValue)
    {
      return node.CheckAttribute(name)?.GetString() ?? defaultValue;
    }

    public static int GetIntAttribute(this IACNode node, string name, int defaultValue)
    {
      return node.CheckAttribute(name)?.GetInt32() ?? defaultValue;
    }

    public static long GetLongAttribute(this IACNode node, string name, long defaultValue)
    {
      return node.CheckAttribute(name)?.GetInt64() ?? defaultValue;
    }

    public static IACNodeAttribute GetAttributeEx(this IACNode node, string attributeName)
    {
      var result = node.CheckAttribute(attributeName);
      // Throws a plain Exception naming the node path and the attribute; every throwing getter
      // above reaches callers through this.
      if (result == null)
        throw new Exception("Node " + node.Path + " does not have attribute: " + attributeName);

      return result;
    }
  }
}
