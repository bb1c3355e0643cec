/*
 * Answers team property lookups from one stored snapshot, which it opens lazily on first use from
 * the short-term archive path for the given scope. Each lookup builds a SearchRequest with a
 * single criterion and finds the team. It then fills a new ObjectPropertiesContext with the team's
 * display name and internal id, and adds mail and description when a group with the same object id
 * exists. Apart from the opened snapshot, nothing is cached, so repeated lookups search again and
 * return new contexts.
 */
using System;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class TeamsSnapshotReadOnlyStorage : IObjectPropertiesReadOnlyStorage
    {
        private TeamsSnapshot snapshot;
        private readonly ISnapshotInformation snapshotInformation;
        private readonly string shortTermArchivePath;
        private readonly Guid scopeId;

        /// <summary>
        /// Only stores its arguments; the snapshot is not opened until the first query.
        /// </summary>
        public TeamsSnapshotReadOnlyStorage(Guid scopeId, string shortTermArchivePath, SnapshotInformation snapshotInformation)
        {
            this.snapshotInformation = snapshotInformation;
            this.shortTermArchivePath = shortTermArchivePath;
            this.scopeId = scopeId;
        }

        /// <summary>
        /// Opens the snapshot on the first call and returns the same instance on every later call.
        /// </summary>
        private TeamsSnapshot GetSnapshot()
        {
            if (snapshot == null)
            {
                OpenSnapshot();
            }

            return snapshot;
        }

        public DateTime SnapshotDateTime => snapshotInformation.TimeOfSnapshot;

        /// <summary>
        /// Returns a new context keyed by the given Guid, or null when the snapshot has no such
        /// team; a team without a matching group still gets its display name and internal id.
        /// </summary>
        public IObjectPropertiesContext GetObjectProperties(Guid guid)
        {
            TraceHelper.TraceVerbose("GetObjectProperties for Id " + guid);
            if (TryFindTeam(guid, out var team))
            {
                var ctx = new ObjectPropertiesContext(guid);
                ctx.UpdatePropertyValue(WellKnownAuditedObjectProperties.DisplayName, team.DisplayName);
                ctx.UpdatePropertyValue(WellKnownAuditedObjectProperties.InternalId, team.InternalId);

                if (TryFindGroup(guid, out var group))
                {
                    ctx.UpdatePropertyValue(WellKnownAuditedObjectProperties.EmailAddress, group.Mail);
                    ctx.UpdatePropertyValue(WellKnownAuditedObjectProperties.Description, group.Description);
                }
                else
                {
                    TraceHelper.TraceVerbose($"Attributes will not be collected for Office Group with Id {guid} as it does not exist");
                }

                return ctx;
            }
            return null;
        }

        /// <summary>
        /// Works like the Guid overload but finds the team by internal id; both the context and the
        /// group lookup use the found team's ObjectId.
        /// </summary>
        public IObjectPropertiesContext GetObjectProperties(string internalId)
        {
            TraceHelper.TraceVerbose("GetObjectProperties for InternalId " + internalId);

            if (TryFindTeam(internalId, out var team))
            {
                var ctx = new ObjectPropertiesContext(team.ObjectId);
                ctx.UpdatePropertyValue(WellKnownAuditedObjectProperties.DisplayName, team.DisplayName);
                ctx.UpdatePropertyValue(WellKnownAuditedObjectProperties.InternalId, team.InternalId);

                if (TryFindGroup(team.ObjectId, out var group))
                {
                    ctx.UpdatePropertyValue(WellKnownAuditedObjectProperties.EmailAddress, group.Mail);
                    ctx.UpdatePropertyValue(WellKnownAuditedObjectProperties.Description, group.Description);
                }
                else
                {
                    TraceHelper.TraceVerbose($"Attributes will not be collected for Office Group with Id {team.ObjectId} as it does not exist");
                }

                return ctx;
            }
            return null;
        }

        /// <summary>
        /// Runs the same search as the lookups but skips building a context.
        /// </summary>
        public bool Contains(Guid objectId)
        {
            return GetTeam(objectId) != null;
        }

        public bool Contains(string internalId)
        {
            return GetTeam(internalId) != null;
        }

        private Team GetTeam(Guid guid)
        {
            var request = new SearchRequest();
            var criteria = new SearchCriteria { SearchedAttribute = SearchedAttribute.ObjectId };
            criteria.Value.SetValue(guid);
            request.Criteria.Add(criteria);
            return GetSnapshot().Teams.FindOne(request);
        }

        /// <summary>
        /// Passes the internal id in a single-criterion request to the teams collection's
        /// FindByInternalId.
        /// </summary>
        private Team GetTeam(string internalId)
        {
            var request = new SearchRequest();
            var criteria = new SearchCriteria { SearchedAttribute = SearchedAttribute.ObjectId };
            criteria.Value.SetValue(internalId);
            request.Criteria.Add(criteria);
            return GetSnapshot().Teams.FindByInternalId(request);
        }

        /// <summary>
        /// Groups are searched by the team's object Guid, so team and group are joined on that id.
        /// </summary>
        private Group GetGroup(Guid guid)
        {
            var request = new SearchRequest();
            var criteria = new SearchCriteria { SearchedAttribute = SearchedAttribute.ObjectId };
            criteria.Value.SetValue(guid);
            request.Criteria.Add(criteria);
            return GetSnapshot().Groups.FindOne(request);
        }

        private bool TryFindTeam(Guid guid, out Team team)
        {
            return (team = GetTeam(guid)) != null;
        }

        private bool TryFindTeam(string internalId, out Team team)
        {
            return (team = GetTeam(internalId)) != null;
        }


        private bool TryFindGroup(Guid guid, out Group group)
        {
            return (group = GetGroup(guid)) != null;
        }

        /// <summary>
        /// Traces before and after creating the snapshot from the decompressed snapshot info, so a
        /// slow or failing open shows in the log.
        /// </summary>
        private void OpenSnapshot()
        {
            System.Diagnostics.Trace.TraceInformation("Opening team snapshot " + snapshotInformation.Name);
            snapshot = TeamsSnapshotFactory.CreateSnapshot(CreateAzureSnapshotInfo(), true);
            System.Diagnostics.Trace.TraceInformation("Team snapshot " + snapshotInformation.Name + " is opened");
        }

        /// <summary>
        /// Builds the snapshot info passed to TeamsSnapshotFactory from the stored snapshot
        /// information, archive path and scope id.
        /// </summary>
        private AzureSnapshotInfo CreateAzureSnapshotInfo()
        {
            return AzureSnapshotInfoFactory.CreateDecompressedSnapshot(snapshotInformation, shortTermArchivePath, scopeId, true, false);
        }

        public void Dispose()
        {
        }
    }
}
