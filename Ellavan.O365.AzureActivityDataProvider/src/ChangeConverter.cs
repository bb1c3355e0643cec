/*
 * Turns one Azure AD change and its metadata into a single audit node tree. The root node carries
 * the object type and path, the action as an int, the modification time as a UTC file time, an
 * optional membership id, and the attributes written by the change node writer. Below the root
 * there can be an object-properties child and a change-detail child. Change details are routed by
 * value type to ToAuditNode overloads that all start from the shared name-setting helper, and
 * logon info properties are added to the change-detail child as string details.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore;
using Ellavan.O365.AzureAdAuditDataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

internal sealed partial class ChangeConverter : IAuditDataToNodeConverter<AzureAdChange>, IDisposable
{
	/// <summary>
	/// The result always holds exactly one node, so a caller never gets zero or several nodes for a
	/// change.
	/// </summary>
	public IEnumerable<IACNode> Convert(AzureAdChange change, ChangeMetadata by)
	{
		return new List<IACNode> { ToAuditNode(change, by) };
	}

	private IACNode ToAuditNode(IAzureAdChange source, ChangeMetadata by)
	{
		var node = ACNodeFactory.CreateNode();
		node.NodeType = EmbeddedResourceCache.LookupString(-1826552030);
		node.SetAttribute(EmbeddedResourceCache.LookupString(-1826552055), source.ObjectType ?? string.Empty);
		node.SetAttribute(EmbeddedResourceCache.LookupString(-1826552040), source.ObjectPath ?? string.Empty);
		node.SetAttribute(EmbeddedResourceCache.LookupString(-1826551957), (int)source.Action);
		// Stored as a Windows file time (100-ns ticks since 1601, UTC), so readers get a long
		// rather than a date value.
		node.SetAttribute(EmbeddedResourceCache.LookupString(-1826551938), source.Subject.ModificationTime.ToFileTimeUtc());

		// The membership attribute is written only when the metadata carries a non-empty id.
		if (by.ObjectMembershipId != Guid.Empty)
			node.SetAttribute(EmbeddedResourceCache.LookupString(-1826551949), by.ObjectMembershipId);

		AddLogonDetails(node, source, by);

		if (source.ObjectProperties.Count > 0)
			node.AddChild(ToObjectPropertiesNode(source));

		// Built before the attach check because logon info may add children to it even when the
		// change has no details of its own.
		var changeDetail = ToAuditNode(source);

		if (ListExtensions.HasItems(source.LogonInfo.Properties))
			AddLogonInfo(changeDetail, source.LogonInfo);

		// The child is attached if it has change details or logon properties; otherwise the
		// collection node is dropped.
		if (source.ChangeDetails.Count > 0 || source.LogonInfo.Properties.Count != 0)
			node.AddChild(changeDetail);

		return node;
	}

	/// <summary>
	/// Each logon property becomes a string-typed detail with its display name, internal name and
	/// one current value, and ToPropertyNode renders it; null info or an empty list adds nothing.
	/// </summary>
	private void AddLogonInfo(IACNode parent, LogonInfo info)
	{
		if (info == null || info.Properties.Count == 0)
			return;

		foreach (var entry in info.Properties)
		{
			var property = new AzureAdChangeDetail() {
				PropertyName = entry.DisplayName,
				PropertyNameInternal = entry.IntName,
				PropertyType = DetailValueType.String
			};
			property.CurrentValues.Add(new AzureAdValue() { Value = entry.Value });

			parent.AddChild(ToPropertyNode(property));
		}
	}

	private static void AddLogonDetails(IACNode target, IAzureAdChange source, ChangeMetadata by)
	{
		var writer = new AzureAdChangeNodeWriter();
		writer.WriteChange(target, source, by);
	}

	/// <summary>
	/// Each detail is converted with its owning change, so string details can read the change's
	/// action.
	/// </summary>
	private static IACNode ToAuditNode(IAzureAdChange source)
	{
		var membersNode = new NodeCollection<AzureAdChangeDetail>(EmbeddedResourceCache.LookupString(-1826551974),
			detail => ToAuditNode(source, detail));
		foreach (var detail in source.ChangeDetails)
		{
			membersNode.Add(detail);
		}

		return membersNode.Node;
	}

	/// <summary>
	/// Object details get only their names, Collection details also get their first old and new
	/// values, String details depend on the action, and any other type goes to ToPropertyNode.
	/// </summary>
	private static IACNode ToAuditNode(IAzureAdChange source, AzureAdChangeDetail detail)
	{
		if (detail.PropertyType == DetailValueType.Object)
			return ToAuditNode(detail, EmbeddedResourceCache.LookupString(-1826552155));

		if (detail.PropertyType == DetailValueType.Collection)
			return ToAuditNode(detail);

		return (detail.PropertyType == DetailValueType.String)
			? ToAuditNode(detail, source.Action)
			: ToPropertyNode(detail);
	}

	/// <summary>
	/// Only the first entry of each list is used, and later values are ignored; a missing list
	/// leaves the attribute off, and a null value is written as an empty string.
	/// </summary>
	private static IACNode ToAuditNode(AzureAdChangeDetail source)
	{
		var targetNode = ToAuditNode(source, EmbeddedResourceCache.LookupString(-1826552180));

		if (ListExtensions.HasItems(source.PreviousValues))
			targetNode.SetAttribute(EmbeddedResourceCache.LookupString(-1826552173), source.PreviousValues.First().Value ?? string.Empty);

		if (ListExtensions.HasItems(source.CurrentValues))
			targetNode.SetAttribute(EmbeddedResourceCache.LookupString(-1826552065), source.CurrentValues.First().Value ?? string.Empty);
		return targetNode;
	}

	/// <summary>
	/// Old values are never written for Add. For other actions, a missing value becomes an explicit
	/// empty attribute, except for Modify, which leaves it off. Example: Add with old "x" and new
	/// "y" writes only "y", Modify with no values writes neither, and any other action with no
	/// values writes both as empty.
	/// </summary>
	private static IACNode ToAuditNode(AzureAdChangeDetail source, ActionType action)
	{
		var targetNode = ToAuditNode(source, EmbeddedResourceCache.LookupString(-1826552119));

		if (ListExtensions.HasItems(source.PreviousValues))
		{
			if (action != ActionType.Add)
				targetNode.SetAttribute(EmbeddedResourceCache.LookupString(-1826552108), source.PreviousValues[0].Value ?? string.Empty);
		}
		else if (action != ActionType.Add && action != ActionType.Modify)
		{
			targetNode.SetAttribute(EmbeddedResourceCache.LookupString(-1826552108), string.Empty);
		}

		if (ListExtensions.HasItems(source.CurrentValues))
			targetNode.SetAttribute(EmbeddedResourceCache.LookupString(-1826552283), source.CurrentValues[0].Value ?? string.Empty);
		else if (action != ActionType.Add && action != ActionType.Modify)
			targetNode.SetAttribute(EmbeddedResourceCache.LookupString(-1826552283), string.Empty);

		return targetNode;
	}

	/// <summary>
	/// The display name falls back to the internal name only when it is null, because ?? does not
	/// replace an empty string. Example: display "" with internal "abc" logs a warning and writes
	/// "" as the name.
	/// </summary>
	private static IACNode ToAuditNode(AzureAdChangeDetail source, string nodeType)
	{
		var node = ACNodeFactory.CreateNode();
		node.NodeType = nodeType;

		if (string.IsNullOrEmpty(source.PropertyNameInternal) == false)
			node.SetAttribute(EmbeddedResourceCache.LookupString(-1826552298), source.PropertyNameInternal);

		if (string.IsNullOrEmpty(source.PropertyName))
			Trace.TraceWarning(EmbeddedResourceCache.LookupString(-1826552221) + source?.PropertyNameInternal);

		node.SetAttribute(EmbeddedResourceCache.LookupString(-1826552401), source.PropertyName ?? source.PropertyNameInternal ?? string.Empty);

		return node;
	}

	/// <summary>
	/// Each key's values are joined into one string; a key with no values yields null, which the
	/// entry node writes as empty.
	/// </summary>
	private static IACNode ToObjectPropertiesNode(IAzureAdChange source)
	{
		var edNode = new NodeCollection<DictionaryEntry>(EmbeddedResourceCache.LookupString(-1826552416), ToAuditNode);
		foreach (var entry in source.ObjectProperties)
		{
			edNode.Add(new DictionaryEntry(entry.Key, ToString(entry.Values)));
		}
		return edNode.Node;
	}

	private static IACNode ToAuditNode(DictionaryEntry entry)
	{
		var node = ACNodeFactory.CreateNode();
		node.NodeType = EmbeddedResourceCache.LookupString(-1826552416);
		node.SetAttribute(EmbeddedResourceCache.LookupString(-1826552401), entry.Key.ToString());
		node.SetAttribute(EmbeddedResourceCache.LookupString(-1826552318), entry.Value?.ToString() ?? string.Empty);

		return node;
	}

	/// <summary>
	/// Returns null for an empty list, not an empty string; the values "a", "b" and "c" become one
	/// string with the separator between each pair.
	/// </summary>
	private static string ToString(IList<string> source)
	{
		return source.Any() == false ? null : string.Join(EmbeddedResourceCache.LookupString(-1826552436), source.ToArray());
	}

	/// <summary>
	/// Nothing to release; the converter holds no fields.
	/// </summary>
	public void Dispose()
	{
	}
}
