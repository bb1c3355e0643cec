/*
 * Builds the node tree returned to callers. A root node carries a flag and a hex-encoded blob
 * attribute, and it holds a session node tagged with a monitoring plan and scope item id. That
 * session node has one child per snapshot date, written in ISO 8601. A single node can also be
 * built from parallel arrays of values, column mappings and attribute names.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Text;
using Ellavan.Common.Services.Time;

internal static class NodeHelper
{
	/// <summary>
	/// A null display name falls back to the single-argument factory overload rather than passing
	/// null through.
	/// </summary>
	public static IACNode CreateNamedNode(string name, string displayName)
	{
		if (displayName == null)
		{
			return ACNodeFactory.CreateNode(name);
		}

		return ACNodeFactory.CreateNode(name, displayName);
	}

	public static IACNode Fail()
	{
		throw new Hrx(unchecked((int)0x80004005));
	}

	public static IACNode CreateRootNode()
	{
		return CreateNamedNode(AttributeNames.Lookup2(470877341), AttributeNames.Lookup2(470877375));
	}

	public static IACNode SetBinaryAttribute(IACNode node, byte[] value)
	{
		node.SetAttribute(AttributeNames.Lookup2(470877200), StringUtils.ToHexString(value));
		return node;
	}

	public static IACNode SetBoolAttribute(IACNode node, bool value)
	{
		node.SetAttribute(AttributeNames.Lookup2(470877326), value);
		return node;
	}

	/// <summary>
	/// The loop runs over names.Length, so values and mappings must be at least that long. A
	/// mapping outside the four handled kinds leaves that attribute unset. Convert.ToInt32 turns a
	/// null value into 0. A StringArray value that is not a string[] is stored as null, while a
	/// null String is stored as an empty string. A Guid entry must hold a boxed Guid, or the
	/// unboxing cast throws.
	/// </summary>
	public static IACNode CreateNodeFromValues(object[] values, ColumnMapping[] mappings, string[] names)
	{
		IACNode node = ACNodeFactory.CreateNode(Guid.NewGuid().ToString());

		for (int i = 0; i < names.Length; i++)
		{
			if (mappings[i] == ColumnMapping.Int32)
			{
				node.SetAttribute(names[i], Convert.ToInt32(values[i]));
			}
			else if (mappings[i] == ColumnMapping.StringArray)
			{
				node.SetAttribute(names[i], values[i] as string[]);
			}
			else if (mappings[i] == ColumnMapping.String)
			{
				node.SetAttribute(names[i], values[i] as string ?? string.Empty);
			}
			else if (mappings[i] == ColumnMapping.Guid)
			{
				node.SetAttribute(names[i], (Guid)values[i]);
			}
		}

		return node;
	}

	/// <summary>
	/// Each dates value becomes one child of the new session node, in enumeration order; an empty
	/// sequence still adds a session node with no children. The session is attached to root only
	/// after it is filled.
	/// </summary>
	public static void AddSnapshotDates(IACNode root, Guid monitoringPlanId, Guid scopeItemId, IEnumerable<DateTime> dates)
	{
		IACNode sessionNode = CreateNamedNode(Guid.NewGuid().ToString(), null);
		sessionNode.SetAttribute(AttributeNames.Lookup2(470877191), monitoringPlanId);
		sessionNode.SetAttribute(AttributeNames.Lookup2(470877247), scopeItemId);
		foreach (DateTime date in dates)
		{
			AddSnapshotDate(sessionNode, date);
		}

		root.AddChild(sessionNode);
	}

	/// <summary>
	/// Returns the parent passed in, not the new date node.
	/// </summary>
	private static IACNode AddSnapshotDate(IACNode parent, DateTime date)
	{
		IACNode dateNode = CreateNamedNode(Guid.NewGuid().ToString(), null);
		dateNode.SetAttribute(AttributeNames.Lookup2(470877227), DateTimeFunctions.DateTimeToIso8601String(date));
		parent.AddChild(dateNode);
		return parent;
	}
}
