/*
 * Removes group changes from a change list when the group's type contains "Unified" (compared
 * case-insensitively), and keeps all other changes. The group type is read from the change itself
 * for Add actions. For other actions it comes from the snapshot, or from the query helper when the
 * snapshot has no record. Each group's verdict is cached by object GUID for the lifetime of the
 * filter, so later changes to the same group skip the lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    class TeamsDiffQueryChangesFilter : IDiffQueryChangesFilter
    {
        private readonly RealTimeStorage _snapshot;
        private readonly AzureAdQueryHelper _queryHelper;
        /// <summary>
        /// These two sets cache verdicts: GUIDs found to be Unified, and GUIDs found not to be. A
        /// GUID is added to only one of them.
        /// </summary>
        private readonly HashSet<Guid> _teamsGuids = new HashSet<Guid>();
        private readonly HashSet<Guid> _notTeamsGuids = new HashSet<Guid>();

        public TeamsDiffQueryChangesFilter(RealTimeStorage snapshot, AzureAdQueryHelper queryHelper)
        {
            _snapshot = snapshot;
            _queryHelper = queryHelper;
        }

        public void Filter(IList<AzureAdChange> changes)
        {
            // The loop runs backwards so that RemoveAt does not shift the indices still to be
            // visited.
            for (int i = changes.Count - 1; i >= 0; i--)
            {
                if (IsMsNotTeams(changes[i]))
                {
                    changes.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns true, which means remove, only for group changes whose groupTypes value contains
        /// "Unified"; non-group changes always return false.
        /// </summary>
        private bool IsMsNotTeams(AzureAdChange change)
        {
            if (!change.ObjectType.Equals("group", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (_notTeamsGuids.Contains(change.ObjectGuid))
            {
                return false;
            }

            if (_teamsGuids.Contains(change.ObjectGuid))
            {
                return true;
            }

            string grouptype = null;
            if (change.Action == ActionType.Add)
            {
                // Only the first current value of groupTypes is examined; e.g. a first value of
                // "Unified" gives true.
                var changeDetail = change.ChangeDetails.FirstOrDefault(d => d.PropertyName.Equals("groupTypes", StringComparison.OrdinalIgnoreCase));
                if (changeDetail != null && changeDetail.CurrentValues.IsNotEmpty())
                {
                    grouptype = changeDetail.CurrentValues.First().Value;
                }
            }
            else
            {
                var objectInfo = _snapshot.GetObjectProperties(change.ObjectGuid);
                if (objectInfo == null)
                {
                    // The query helper is called only when the snapshot has no entry for the
                    // object.
                    var apiObjectInfo = _queryHelper.GetObjectProperties(change.ObjectGuid, "group");
                    apiObjectInfo.Properties.TryGetValue("groupTypes", out grouptype);
                }
                else
                {
                    objectInfo.TryGetPropertyValue("groupTypes", out grouptype);
                }
            }

            // A missing or empty group type also counts as not Unified and is cached that way, so
            // that group is never looked up again.
            if (string.IsNullOrEmpty(grouptype) || grouptype.IndexOf("Unified", StringComparison.OrdinalIgnoreCase) < 0)
            {
                _notTeamsGuids.Add(change.ObjectGuid);
                return false;
            }

            _teamsGuids.Add(change.ObjectGuid);
            return true;
        }
    }
}
