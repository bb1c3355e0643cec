using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    // The members of this partial class that its other file calls and that the tree lost.
    public partial class AzureAdChangeMatchingManager
    {
        /// <summary>
        /// The matched change takes the team GUID of its pair (null for an added object with none).
        /// </summary>
        private static void UpdateTeamGuid(AzureAdChange change, string teamGuid)
        {
            change.TeamGuid = teamGuid;
        }

        /// <summary>
        /// The group counterpart of MatchGroupMembershipUserChanges: every main add-member change
        /// that has this group's GUID as a member value gets the group name in place of the GUID
        /// and is reported; the group change is held only when no main change referred to it.
        /// </summary>
        private IEnumerable<AzureAdChangeMatchingResult> MatchGroupMembershipGroupChanges(
            AzureAdChange groupChange,
            IEnumerable<AzureAdChange> changes)
        {
            bool matched = false;
            foreach (AzureAdChange change in changes)
            {
                if (!AzureAdChangeOperationHelper.CheckAddMemberChange(change, CoreConstants.AzureAd.PROPERTYNAME_MEMBERGUID))
                    continue;

                bool changed = false;
                foreach (AzureAdValue value in change.ChangeDetails
                    .Where(d => d.PropertyName.Equals(CoreConstants.AzureAd.PROPERTYNAME_MEMBERGUID, StringComparison.OrdinalIgnoreCase))
                    .SelectMany(d => d.CurrentValues))
                {
                    if (Guid.TryParse(value.Value, out var memberGuid) && memberGuid == groupChange.ObjectGuid)
                    {
                        value.Value = groupChange.Name;
                        changed = true;
                    }
                }

                if (changed)
                {
                    matched = true;
                    yield return new AzureAdChangeMatchingResult { Change = change, Status = AzureAdChangeMatchingResultStatus.Report };
                }
            }

            if (!matched)
                yield return new AzureAdChangeMatchingResult { Change = groupChange, Status = AzureAdChangeMatchingResultStatus.SaveToPocket };
        }
    }
}
