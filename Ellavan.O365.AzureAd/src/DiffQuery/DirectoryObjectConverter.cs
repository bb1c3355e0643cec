/*
 * Maps a diff-query object change to an audit change with one single-valued detail per changed
 * property. It drops changes whose only property is the "changes" marker. Because of that,
 * ConvertToChanges can return a list with null entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
	internal class DirectoryObjectConverter
	{
		public static IEnumerable<AzureAdChange> ConvertToChanges(IList<DiffQueryCommonChange> changes)
		{
			return changes.Select(ConvertToChange).ToList();
		}

		public static AzureAdChange ConvertToChange(DiffQueryCommonChange change)
		{
			var result = new AzureAdChange
				{
					Action = change.ActionType,
					ObjectType = change.AffectedObject.Type,
					ObjectPath = change.AffectedObject.Path,
					ObjectGuid = change.AffectedObject.Id,
					ExchangeIdentity = change.AffectedObject.ExchangeIdentity
				};

			result.Subject.ModificationTime = change.CreationTime;
			result.TimeWrittenInfo.TimeWritten = change.CreationTime;

			// Each property becomes its own detail, with the raw value as the current value and
			// Guid.Empty as its object id, since plain properties reference no object.
			foreach (var pair in change.Properties)
			{
				var changeDetail = new AzureAdChangeDetail
					{
						PropertyType = DetailValueType.SingleValue,
						PropertyName = pair.Key,
						PropertyNameInternal = pair.Key
					};
				changeDetail.CurrentValues.Add(new AzureAdValue { ObjectGuid = Guid.Empty, Value = pair.Value });

				result.ChangeDetails.Add(changeDetail);
			}

			// Returns null when the sole detail is named "changes" (case-insensitive, either
			// name). For example, {changes} gives null, {changes, displayName} keeps the result,
			// and no properties keeps a result with zero details.
			return !IsRenameOrMoveChangeWithoutModified(result.ChangeDetails, @"changes") ? result : null;
		}

		private static bool IsRenameOrMoveChangeWithoutModified(ICollection<AzureAdChangeDetail> changeDetails, string detailPropertyShowChangesInAuditReports)
		{
			return changeDetails.Count == 1 &&
				(changeDetails.First().PropertyNameInternal.Equals(detailPropertyShowChangesInAuditReports, StringComparison.OrdinalIgnoreCase)
				|| changeDetails.First().PropertyName.Equals(detailPropertyShowChangesInAuditReports, StringComparison.OrdinalIgnoreCase));
		}
	}
}
