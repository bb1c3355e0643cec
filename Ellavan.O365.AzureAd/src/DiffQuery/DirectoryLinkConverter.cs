/*
 * Maps a diff-query link change to an audit change: the source object becomes the modified object,
 * and the link is recorded as one multi-valued detail named by the association type, holding the
 * target object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
	internal class DirectoryLinkConverter
	{
		public static IEnumerable<AzureAdChange> ConvertToChanges(IList<DiffQueryLinkChange> changes)
		{
			return changes.Select(ConvertToChange).ToList();
		}

		public static AzureAdChange ConvertToChange(DiffQueryLinkChange change)
		{
			var azureadChange = new AzureAdChange
				{
					Action = ActionType.Modified,
					TimeWrittenInfo = { TimeWrittenStart = change.CreationTime, TimeWritten = change.CreationTime },
					ObjectType = change.SourceObject.Type,
					ObjectPath = change.SourceObject.Path,
					ObjectGuid = change.SourceObject.Id,
					ExchangeIdentity = change.SourceObject.ExchangeIdentity,
					Subject = { ModificationTime = change.CreationTime }
			};

			var changeDetail = new AzureAdChangeDetail { PropertyType = DetailValueType.MultiValue };

			// After this block, changeDetail carries the association type as both its display and
			// internal property name.
			var changeDetail1 = changeDetail;
			changeDetail1.PropertyNameInternal = change.AssociationType;
			changeDetail1.PropertyName = change.AssociationType;

			changeDetail = changeDetail1;
			
			azureadChange.ChangeDetails.Add(changeDetail);

			// The warning is only traced; the value below is still built from the empty Guid and
			// added.
			if (change.TargetObject.Id == Guid.Empty)
				Trace.TraceWarning(@"Skipping change with empty target object. Source: {0} ({1}).", azureadChange.ObjectPath, azureadChange.ObjectGuid);

			var value = new AzureAdValue { ObjectGuid = change.TargetObject.Id, Value = change.TargetObject.Path };

			// TargetDeleted picks the side: a live target goes into CurrentValues, and a deleted
			// one into PreviousValues, so a removed link appears as a former value.
			if (!change.TargetDeleted)
				changeDetail.CurrentValues.Add(value);
			else
				changeDetail.PreviousValues.Add(value);


			return azureadChange;
		}
	}
}
