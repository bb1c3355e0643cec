/*
 * Turns one diff-query JSON node into a DiffQueryLinkChange describing a link between a source
 * object and a target object, and appends it to the caller's list. Only a node whose change-kind
 * equals the single link-update constant is accepted. A null node, a missing kind or another kind
 * returns false and leaves the list unchanged. Matched property names are read case-insensitively,
 * and unmatched properties are dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.DiffQuery.TransitionalDataConversion.NodeConverters
{
	internal sealed class NodeToLinkChangeConverter : INodeToLinkChangeConverter
	{
		public bool TryConvert(JsonNode node, List<DiffQueryLinkChange> changes)
		{
			string text = default;
			// The change is only a local until the end, so a rejected node never reaches the
			// caller's list.
			DiffQueryLinkChange change = new DiffQueryLinkChange
			{
				CreationTime = DateTime.UtcNow
			};
			if (node == null)
			{
				return false;
			}
			if (!node.TryGetProperty(Strings.DiffQueryChangeKind, out string changeKind))
			{
				Trace.TraceInformation(Strings.DiffQueryOdbcNoChangeKindWarning);
				return false;
			}
			if (!changeKind.EqualsOrdinalIgnoreCase(Strings.DiffQueryLinkChangeUpdate))
			{
				return false;
			}
			foreach (string key in node.Properties.Keys)
			{
				text = key;
				if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryChangeDataType))
				{
					change.InternalDataType = node.Properties[text].GetValue();
				}
				else if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryChangeDeleteTime))
				{
					change.DeletionTimestamp = node.Properties[text].GetValue();
				}
				else if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryChangeIsDeleted))
				{
					// TargetDeleted is set from the key's presence alone and the value is never
					// read, so a property holding false still marks the target deleted.
					change.TargetDeleted = true;
				}
				else if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryLinkChangeAssociationType))
				{
					change.AssociationType = node.Properties[text].GetValue();
				}
				else if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryLinkChangeSource))
				{
					// new Guid throws on a non-GUID string, and the exception leaves before
					// anything is added to the list.
					change.SourceObject.Id = new Guid(node.Properties[text].GetValue());
				}
				else if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryLinkChangeSourceType))
				{
					change.SourceObject.Type = node.Properties[text].GetValue();
				}
				else if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryLinkChangeSourceUri))
				{
					change.SourceObject.Uri = node.Properties[text].GetValue();
				}
				else if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryLinkChangeTarget))
				{
					change.TargetObject.Id = new Guid(node.Properties[text].GetValue());
				}
				else if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryLinkChangeTargetType))
				{
					change.TargetObject.Type = node.Properties[text].GetValue();
				}
				else if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryLinkChangeTargetUri))
				{
					change.TargetObject.Uri = node.Properties[text].GetValue();
				}
			}
			// The list is appended only after every property has been read, so one call adds at
			// most one entry and an exception part way through adds none.
			changes.Add(change);
			return true;
		}
	}
}
