/*
 * Turns one parsed JSON node from a diff query into a DiffQueryCommonChange. It returns false when
 * the node is null, has no change-kind property, or has a kind that matches none of the three
 * accepted kind constants. Each property name is matched case-insensitively with ordinal
 * comparison and routed into a typed field of the change.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.DiffQuery.TransitionalDataConversion.NodeConverters
{
	internal sealed class NodeToCommonChangeConverter : INodeToCommonChangeConverter
	{
		public bool TryConvert(JsonNode node, out DiffQueryCommonChange change)
		{
			string text = default;
			// The change is built before any check, so on a false return the out parameter holds
			// an empty change stamped with the current UTC time rather than null.
			change = new DiffQueryCommonChange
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
			if (!changeKind.EqualsOrdinalIgnoreCase(Strings.DiffQueryCommonChangeAdd) && !changeKind.EqualsOrdinalIgnoreCase(Strings.DiffQueryCommonChangeUpdate) && !changeKind.EqualsOrdinalIgnoreCase(Strings.DiffQueryCommonChangeDelete))
			{
				return false;
			}
			// Unrecognised properties are copied into Properties when their value is not
			// null.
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
				else if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryChangeOdataId))
				{
					// new Guid throws on a string that is not a valid GUID; nothing here catches
					// it, so the exception leaves TryConvert instead of a false result.
					change.AffectedObject.Id = new Guid(node.Properties[text].GetValue());
				}
				else if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryCommonChangeType))
				{
					change.AffectedObject.Type = node.Properties[text].GetValue();
				}
				else if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryChangeIsDeleted))
				{
					// PresentInChange is set before parsing, so an unparsable flag still marks the
					// property as present while IsDeleted keeps its default of false.
					change.IsDeletedProperty.PresentInChange = true;
					if (bool.TryParse(node.Properties[text].GetValue(), out var result))
					{
						change.IsDeletedProperty.IsDeleted = result;
					}
				}
				else
				{
					if (text.EqualsOrdinalIgnoreCase(Strings.DiffQueryChangeIsSoftDeleted))
					{
						change.IsDeletedProperty.PresentInChange = true;
						if (bool.TryParse(node.Properties[text].GetValue(), out var result2))
						{
							change.IsDeletedProperty.IsSoftDeleted = result2;
						}
						// continue skips the generic copy below, so the soft-delete key is not
						// also stored in Properties.
						continue;
					}
					JsonVal jsonVal = node.Properties[text];
					if (jsonVal.Type != JsonValueType.NULL)
					{
						change.Properties.Add(text, jsonVal.GetValue());
					}
				}
			}
			return true;
		}
	}
}
