/*
 * Builds a per-team sharing report from snapshot data. For each non-admin site collection of a
 * team, it reads objects and effective permissions and spreads subtree-root permissions to the
 * files in that subtree. It then keeps only objects that carry some permission, converts and
 * optionally classifies them, and records who created anonymous or flexible sharing links on them.
 * One instance is reused across teams: it accumulates deduplicated principal ids and a map from
 * team id to a sequential internal id. Any exception inside Process is logged and turned into an
 * error report instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.O365.Spa.Sit.DataClassification;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Team;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams
{
    internal class TeamProcessor : ITeamProcessor
    {
        /// <summary>
        /// Principal ids from the permissions of every team reported with shared content; the list
        /// grows over successive Process calls and holds each id once.
        /// </summary>
        private List<int> _allTeamsEffectivePrincipalIds;
        /// <summary>
        /// Creator ids of counted sharing links, accumulated the same way across teams.
        /// </summary>
        private List<int> _allTeamsSharedByPrincipalIds;

        /// <summary>
        /// Filled only for teams that produced both shared objects and permissions, and also used
        /// to reject a team id seen before.
        /// </summary>
        private readonly Dictionary<string, int> _teamAadIdToInternalIdMap;
        /// <summary>
        /// Advances only when a team enters the map, so reported teams get ids 0, 1, 2 in order.
        /// For example, teams A (shared), B (nothing shared) and C (shared) get 0, -1 and 1.
        /// </summary>
        private int _internalTeamId;
        /// <summary>
        /// Keyed by team id; the value becomes the team's creator, and a missing key fails the
        /// team.
        /// </summary>
        private readonly Dictionary<string, string> _siteGroupsIds;
        private readonly ISitObjectClassifier _classifier;
        private readonly ILog _logger = LogManager.GetCurrentClassLogger();

        public TeamProcessor(Dictionary<string, string> siteGroupsIds, ISitObjectClassifier _classifier)
        {
            _siteGroupsIds = siteGroupsIds;
            this._classifier = _classifier;
            SetAllTeamsEffectivePrincipalIds(new List<int>());
            SetAllTeamsSharedByPrincipalIds(new List<int>());
            _teamAadIdToInternalIdMap = new Dictionary<string, int>();
            _internalTeamId = 0;
        }

        public List<int> AllTeamsEffectivePrincipalIds => _allTeamsEffectivePrincipalIds;

        private void SetAllTeamsEffectivePrincipalIds(List<int> value)
        {
            _allTeamsEffectivePrincipalIds = value;
        }

        public List<int> AllTeamsSharedByPrincipalIds => _allTeamsSharedByPrincipalIds;

        private void SetAllTeamsSharedByPrincipalIds(List<int> value)
        {
            _allTeamsSharedByPrincipalIds = value;
        }

        public Dictionary<string, int> TeamAadIdToInternalIdMap => _teamAadIdToInternalIdMap;

        public TeamReportInfo Process(string teamId, List<SiteCollection> siteCollections,
            ISnapshotReader reader)
        {
            TeamReportInfo teamReportInfo;
            List<EffectivePrincipalPermission> effectivePrincipalPermissions;
            List<TeamsObject> sharedObjects;
            List<TeamObjectSharedBy> sharedBy;
            string createdBy;
            try
            {
                // A repeated team id throws here, and the catch turns it into an error report
                // while the earlier mapping stays as it was.
                if (TeamAadIdToInternalIdMap.ContainsKey(teamId))
                {
                    throw new ArgumentException("Team with id: " + teamId + " duplicate already exists");
                }
                // Any entry flagged as a default channel also throws, so the team ends as an error
                // report.
                if (siteCollections.Any(x => x.IsDefaultChannel))
                {
                    throw new ArgumentException("Team with id: " + teamId + " has an example of already added team");
                }

                // Looked up before any snapshot reading, so a team missing from the owner map
                // fails without touching the reader.
                createdBy = GetCreatedBy(teamId);
                {
                    var converter = new SpoObjectToTeamsObjectConverter();
                    sharedObjects = new List<TeamsObject>();
                    effectivePrincipalPermissions = new List<EffectivePrincipalPermission>();
                    sharedBy = new List<TeamObjectSharedBy>();

                    foreach (var sc in siteCollections)
                    {
                        switch (sc)
                        {
                            // Admin site collections are skipped; every other type is read.
                            case { Type: not SiteCollectionType.Admin }:
                            {
                                var scReader = reader.GetSiteCollectionSnapshotReader(sc.Id);

                                var spoObjects = scReader.GetSpoObjects().ToList();

                                // A site collection without objects contributes nothing, and its
                                // permissions are never read.
                                if (spoObjects.Count == 0)
                                {
                                    break;
                                }
                                var effectivePerms = scReader.GetEffectivePrincipalPermissions()
                                    .ToList();
                                // Subtree info may be null, in which case GetSharingLinks returns
                                // the effective permissions unchanged.
                                var subtreeInfo = scReader.GetSubtreeInfos()?.ToList();
                                var sharingLinks = GetSharingLinks(effectivePerms, subtreeInfo);
                                if (!sharingLinks.Any())
                                {
                                    break;
                                }
                                // Only objects with at least one permission entry are converted,
                                // and null conversions are dropped. Keying by the former id lets
                                // link and permission entries be translated to the new Id. Two
                                // converted objects with the same OldId make ToDictionary throw,
                                // which fails the whole team.
                                var dictionaryOfObjects = spoObjects
                                    .Where(x => sharingLinks.Any(y => y.ObjectId == x.Id))
                                    .Select(converter.Convert)
                                    .Where(x => x != null).ToDictionary(x => x.OldId, x => x);
                                // Counts only anonymous view, anonymous edit and flexible links on
                                // kept objects, and ignores links whose creator id is -1. Distinct
                                // relies on TeamObjectSharedBy equality to collapse repeats.
                                var sharingLinksConverted = scReader.GetSharingLinks()
                                    .Where(x => x.Type is SharingLinkType.AnonymousEdit
                                        or SharingLinkType.AnonymousView or SharingLinkType.Flexible)
                                    .Where(x => dictionaryOfObjects.ContainsKey(x.ObjectId))
                                    .Where(x => x.CreatorPrincipalId != -1)
                                    .Select(x => new TeamObjectSharedBy(dictionaryOfObjects[x.ObjectId].Id,
                                                x.CreatorPrincipalId))
                                    .Distinct();

                                var permOfAllObj = sharingLinks
                                    .Where(x => dictionaryOfObjects.ContainsKey(x.ObjectId))
                                    .Select(x => new EffectivePrincipalPermission(
                                        dictionaryOfObjects[x.ObjectId].Id,
                                        x.PrincipalId, x.Permissions)).ToList();

                                sharedBy.AddRange(sharingLinksConverted);
                                // Keeps only items the classifier returns as TeamsObject.
                                sharedObjects.AddRange(_classifier
                                    .GetClassifiedObjectsIfEnabled(dictionaryOfObjects.Values).OfType<TeamsObject>());
                                effectivePrincipalPermissions.AddRange(permOfAllObj);
                                break;
                            }
                        }
                    }

                    // With an empty site collection list, these helpers throw from First,
                    // producing an error report.
                    var url = GetTeamUrl(siteCollections);
                    var name = GetTeamName(siteCollections);
                    // A team is valid only when both lists are non-empty. Otherwise it gets id -1
                    // and touches neither the map nor the shared id lists, though its collected
                    // data is still returned.
                    if (sharedObjects.Any() && effectivePrincipalPermissions.Any())
                    {
                        // Only ids not already present are appended, so both lists stay free of
                        // duplicates across teams.
                        AllTeamsSharedByPrincipalIds.AddRange(
                            sharedBy.Select(x => x.SharedById).Distinct().Where(x => !AllTeamsSharedByPrincipalIds.Contains(x)));
                        AllTeamsEffectivePrincipalIds.AddRange(effectivePrincipalPermissions.Select(x => x.PrincipalId).Distinct()
                            .Where(x => !AllTeamsEffectivePrincipalIds.Contains(x)));
                        this.TeamAadIdToInternalIdMap.Add(teamId, _internalTeamId);

                        // The post-increment hands this team the current id and reserves the next.
                        teamReportInfo = new TeamReportInfo(true, false, _internalTeamId++, teamId, url,
                            name, createdBy, sharedObjects,
                            effectivePrincipalPermissions, sharedBy);
                    }
                    else
                    {
                        teamReportInfo = new TeamReportInfo(false, false, -1, teamId, url,
                            name, createdBy, sharedObjects,
                            effectivePrincipalPermissions, sharedBy);

                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception for team = " + teamId, ex);
                // The error report carries the error flag, id -1 and empty values, which
                // distinguishes it from a team that merely had nothing shared.
                teamReportInfo = new TeamReportInfo(false, true, -1, teamId, string.Empty,
                    string.Empty, string.Empty, new List<TeamsObject>(),
                    new List<EffectivePrincipalPermission>(),
                    new List<TeamObjectSharedBy>());
            }

            return teamReportInfo;
        }

        private static List<EffectivePrincipalPermission> GetSharingLinks(
            List<EffectivePrincipalPermission> effectivePerms, List<ObjectsSubtreeInfo> subtreeInfo)
        {
            // With no subtree info the input is returned as is, without merging pairs or dropping
            // zero masks.
            if (subtreeInfo == null || !subtreeInfo.Any())
            {
                return effectivePerms;
            }
            // Starts from a copy so added file entries do not alter the caller's list.
            var allPermOfAllObj = new List<EffectivePrincipalPermission>(effectivePerms);

            foreach (var objectsSubtreeInfo in subtreeInfo)
            {
                // Every entry for the subtree root is copied to its files, one per principal.
                var effectivePrincipalPermissionRoot = effectivePerms
                    .Where(x => x.ObjectId == objectsSubtreeInfo.RootId).ToList();
                if (!effectivePrincipalPermissionRoot.Any())
                {
                    continue;
                }

                // Example: root R grants principal 5 mask A, and its subtree lists files F1 and
                // F2, so entries (F1,5,A) and (F2,5,A) are added.
                foreach (var fileId in objectsSubtreeInfo.FilesIds)
                {
                    foreach (var root in effectivePrincipalPermissionRoot)
                    {
                        allPermOfAllObj.Add(new EffectivePrincipalPermission(fileId,
                            root.PrincipalId,
                            root.Permissions));
                    }
                }
            }

            List<EffectivePrincipalPermission> groupedList = new List<EffectivePrincipalPermission>();
            // Entries for the same object and principal are merged by OR-ing their masks. If F1
            // already had (F1,5,B), the result is one entry (F1,5,A|B).
            foreach (var group in allPermOfAllObj.GroupBy(x => new {ObjectId = x.ObjectId, PrincipalId = x.PrincipalId}))
            {
                var perm = Permissions.EmptyMask;
                foreach (var effectivePrincipalPermission in group)
                {
                    perm |= effectivePrincipalPermission.Permissions;
                }

                // Pairs whose merged mask is zero are dropped, so a grant of nothing does not make
                // an object count as shared.
                if (perm != 0)
                {
                    groupedList.Add(new EffectivePrincipalPermission(group.Key.ObjectId, group.Key.PrincipalId,
                        perm));
                }
            }
            return groupedList;
        }

        /// <summary>
        /// Prefers the default-channel entry's team name, else the first entry's; throws on an
        /// empty list.
        /// </summary>
        private static string GetTeamName(List<SiteCollection> sc)
        {
            return sc.FirstOrDefault(x => x.IsDefaultChannel)?.TeamName ?? sc.First().TeamName;
        }

        private static string GetTeamUrl(List<SiteCollection> sc)
        {
            var mainChannelWebUrl = sc.FirstOrDefault(x => x.IsDefaultChannel)?.Url ?? sc.First().Url;

            // A single site collection supplies its own URL.
            if (sc.Count == 1)
            {
                return mainChannelWebUrl;
            }

            // With several entries, the one whose Name equals its TeamName supplies the URL,
            // falling back to the default-channel or first entry.
            return sc.FirstOrDefault(x => x.Name == x.TeamName)?.Url ?? mainChannelWebUrl;
        }

        private string GetCreatedBy(string teamId)
        {
            // A missing owner throws ArgumentException, which Process catches and reports as an
            // error.
            if (!_siteGroupsIds.TryGetValue(teamId, out var ownerId))
            {
                throw new ArgumentException("Group does not have owners: " + teamId);
            }

            return _siteGroupsIds[teamId];
        }
    }
}
