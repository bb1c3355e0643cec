/*
 * Turns one activity record into an audit change. Top-level fields are copied across, the account
 * name fills Who, and the first network item fills the workstation and MAC fields. Each detail
 * entry then becomes a change detail, with multi-value entries added before single-value ones.
 */
using System;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Core.AuditArchive.Models;

internal sealed class AuditChangeCreationPolicy : IContextCreationPolicy<AuditChange, ActivityRecord>
{
    public AuditChange Create(ActivityRecord record)
    {
        if (record == null)
        {
            throw new ArgumentNullException(nameof(record));
        }

        // The action is cast to the change-type enum by its numeric value, so renumbering either
        // enum changes the resulting change type.
        var result = new AuditChange
        {
            ObjectPath = record.ObjectPath,
            ObjectUrl = record.Url,
            ObjectType = record.ObjectType,
            ChangeType = (AuditChangeType) record.Action,
            WhenChanged = record.Time,
            WhereChanged = record.Where
        };
        result.Who = record.Account?.Name;

        // Only the first network item is used, and a null or empty list leaves Workstation and Mac
        // unset.
        var networkInfo = record.NetworkInfoItems?.FirstOrDefault();

        if (networkInfo != null)
        {
            result.Workstation = networkInfo.Workstation;
            result.Mac = networkInfo.MacAddress;
        }

        // A record without details returns here, and no change details are added.
        if (record.Details == null)
            return result;

        if (record.Details.MultipleChanges != null)
        {
            // For multi-value entries, the added values are stored as the new value and the
            // removed values as the old value.
            foreach (var mChange in record.Details.MultipleChanges)
            {
                result.ChangeDetails.Add(new AuditChangeDetail
                {
                    IsMultipleValue = true,
                    DisplayName = mChange.Name,
                    Name = mChange.InternalName,
                    NewValue = mChange.AddedValues,
                    OldValue = mChange.RemovedValues
                });
            }
        }

        if (record.Details.Changes != null)
        {
            foreach (var change in record.Details.Changes)
            {
                result.ChangeDetails.Add(new AuditChangeDetail
                {
                    IsMultipleValue = false,
                    DisplayName = change.Name,
                    Name = change.InternalName,
                    NewValue = change.NewValue,
                    OldValue = change.OldValue
                });
            }
        }

        return result;
    }
}
