/*
 * Removes Azure AD changes whose object is a team. An object counts as a team if its guid is in
 * the set loaded from the last teams collection file at construction, or if the teams object-id
 * map holds at least one item for it. The single-change Filter returns true to mean "drop", and
 * the sequence overload keeps only changes for which it returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.AzureAd.EventChangeMatching;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.Snapshot.ObjectPropertiesStorage
{
    internal class TeamsChangesFilter : IFilter<AzureAdChange>
    {
        /// <summary>
        /// Filled once in the constructor; later hits in the map are not added to it.
        /// </summary>
        private readonly HashSet<Guid> _teamGuids = new HashSet<Guid>();

        private readonly IFileDataMap<Guid, Team> _teams;

        private readonly TeamsGuidCollectionFileStorage _teamsCollectionStorage;

        public TeamsChangesFilter(AzureSnapshotInfo snapshotInfo, TeamsGuidCollectionFileStorage teamsCollectionStorage)
        {
            // The map is opened from the snapshot info, with items converted by
            // TeamGroupConverter.Convert and the object-id map suffix.
            this._teams = TeamsMapHelper.GetMap<Guid, Team>(snapshotInfo, TeamGroupConverter.Convert, TeamsMapHelper.ObjectIdMapSuffix);
            this._teamsCollectionStorage = teamsCollectionStorage;
            this.InitializeTeamsPropertyBag();
        }

        private void InitializeTeamsPropertyBag()
        {
            // The constructor reads the file right away, so the collection storage must be
            // readable when the filter is built.
            var teamObjects = this._teamsCollectionStorage.LoadLastFile();
            this._teamGuids.AddRange(teamObjects.Select(t => t.ObjectId));
        }

        private bool IsTeamObject(Guid objectGuid)
        {
            // The set is checked first, and the map is consulted only for guids that are not in
            // it.
            if (this._teamGuids.Contains(objectGuid))
            {
                return true;
            }

            var request = new SearchRequest();

            SearchCriteria criteria;
            (criteria = new SearchCriteria()).SearchedAttribute = SearchedAttribute.ObjectId;
            criteria.Value.SetValue(objectGuid);

            request.Criteria.Add(criteria);

            // A count above zero in the teams map marks the object as a team.
            return _teams.ItemsCount(objectGuid) > 0;
        }

        public IEnumerable<AzureAdChange> Filter(IEnumerable<AzureAdChange> changes)
        {
            // The result is lazy, so each change is tested only when the caller enumerates.
            return changes.Where(c => !this.Filter(c));
        }

        public bool Filter(AzureAdChange change)
        {
            return IsTeamObject(change.ObjectGuid);
        }

        public void Dispose()
        {
        }
    }
}
