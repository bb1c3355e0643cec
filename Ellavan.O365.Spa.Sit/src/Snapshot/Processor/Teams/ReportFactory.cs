/*
 * Builds the Teams part of a report from a snapshot. It reads site collections and principals,
 * groups the sites by team id and hands each group to TeamProcessor. For each processed team it
 * writes that team's objects, permissions and sharing data, and adds the team to a common team
 * list. After the loop it writes team owners from principal memberships, then only the principals
 * that some team references. A failed team does not stop the rest; failures become one warning at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.O365.Spa.Sit.DataClassification;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations.Enums;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams
{
    /// <summary>
    /// Holds the snapshot reader, report writer, classifier and status sink for a single host item;
    /// each CreateTeamsReport call reads the snapshot again.
    /// </summary>
    internal class ReportFactory
    {
        private readonly HostItemKey _hostItemKey;
        private readonly IStatusRegistrator _statusRegistrator;
        private readonly ISitObjectClassifier _objectClassifier;
        private readonly ISnapshotReader _snapshotReader;
        private readonly IReportWriter _reportWriter;

        private readonly ILog _log = LogManager.GetCurrentClassLogger();

        public ReportFactory(
            HostItemKey hostItemKey,
            ISnapshotReader snapshotReader,
            IReportWriter reportWriter,
            IStatusRegistrator statusRegistrator,
            ISitObjectClassifier objectClassifier)
        {
            _hostItemKey = hostItemKey;
            _statusRegistrator = statusRegistrator;
            _objectClassifier = objectClassifier;
            // Only the reader and writer are null-checked here; hostItemKey, statusRegistrator and
            // objectClassifier are stored as passed.
            _snapshotReader =
                Throw.IfNullElseReturn(snapshotReader, "ISnapshotReader expected");
            _reportWriter =
                Throw.IfNullElseReturn(reportWriter, "IReportWriter expected");
        }

        public void CreateTeamsReport()
        {
            var commonSnapshotReader = _snapshotReader.GetCommonSnapshotReader();
            IEnumerable<SiteCollection> sites = commonSnapshotReader.GetSiteCollections();
            // Materialized because principals are enumerated twice: once for the email map and
            // again to build the TeamPrincipal set.
            var principals = commonSnapshotReader.GetPrincipals().ToList();
            bool isFailed = false;

            // Maps AAD group ids to emails for AadGroup principals with a non-empty AadId.
            // Grouping keeps the first principal per AadId, so ToDictionary cannot hit a duplicate
            // key: two principals with AadId "a" yield one entry carrying the first one's email.
            var aadIdToEmail = principals
                .Where(principal => principal.Type == PrincipalType.AadGroup && !string.IsNullOrEmpty(principal.AadId))
                .GroupBy(principal => principal.AadId)
                .Select(principal => principal.FirstOrDefault()).Where(f => f != null)
                .Distinct()
                .ToDictionary(principal => principal.AadId, principal => principal.Email);

            // The common writer and team consumer stay open across the whole loop and the owner
            // and principal steps, and are disposed only after them.
            using (var commonReportWriter = _reportWriter.GetCommonReportWriter())
            using (var teamConsumer = commonReportWriter.GetTeamConsumer())
            {
                var teamsProcessor = new TeamProcessor(aadIdToEmail, _objectClassifier);
                // Becomes true once any site group is processed; it decides whether principals are
                // carried into the owner and principal output.
                bool principalMembershipBuilded = false;
                foreach (var group in sites
                    .GroupBy(site => site.TeamId))
                {
                    var teamProcessedResult = teamsProcessor.Process(group.Key, group.ToList(), _snapshotReader);
                    principalMembershipBuilded = principalMembershipBuilded || teamProcessedResult.IsProcessed;
                    // A failed team gets no output but the loop goes on. A result that is neither
                    // failed nor processed is skipped silently.
                    if (teamProcessedResult.IsFailed)
                    {
                        isFailed = true;
                    }
                    else if (teamProcessedResult.IsProcessed)
                    {
                        // The per-team writer is disposed before the team is added to the common
                        // list.
                        using (var teamReportWriter = _reportWriter.GetTeamReportWriter(teamProcessedResult.TeamId))
                        {
                            _log.Info($"Write data for team {teamProcessedResult.TeamId}");
                            WriteTeamData(teamReportWriter, teamProcessedResult);
                        }

                        WriteReportCommonData(teamConsumer, teamProcessedResult);
                    }
                }

                // Stays empty when no team was processed, so the owner step then writes an empty
                // owner list and no principals are written.
                var principalsResult = new HashSet<TeamPrincipal>();
                if (principalMembershipBuilded)
                {
                    principalsResult = principals
                        .Select(principal => new TeamPrincipal(
                            principal.Id, principal.Name, principal.AadId, principal.Email, principal.Type, principal.WellKnownType))
                        .ToHashSet();
                }
                else
                {
                    // The team consumer gets an empty list rather than no Put call at all.
                    teamConsumer.Put(new List<Team>());
                    _log.Info("Teams step for this target wasn't have site collection for processing");
                }
                // Team owners are built before principals are filtered, because owner ids are one
                // of the filter's inputs.
                var teamOwnersIds = BuildPrincipalMembership(commonSnapshotReader, commonReportWriter, principalsResult, teamsProcessor.TeamAadIdToInternalIdMap);
                // A principal is written only if some team lists it as an effective principal, as
                // an owner or as a sharer.
                WriteTeamsPrincipals(principalsResult.Where(principal => teamsProcessor.AllTeamsEffectivePrincipalIds.Contains(principal.Id) || teamOwnersIds.Contains(principal.Id) || teamsProcessor.AllTeamsSharedByPrincipalIds.Contains(principal.Id)), commonReportWriter);
            }

            if (isFailed)
            {
                // One warning for the whole run, however many teams failed.
                _statusRegistrator.AddItemWarning(ContainerTaskManager.Context.CollectTeamsReportContext.ToString(), _hostItemKey,
                    new Exception("Problems are detected during Team report processing. See SPA logs for details"));
            }

        }

        /// <summary>
        /// For each AadGroupOwners principal whose AadId maps to a processed team, the children of
        /// its membership rows become owners of that team. Returns the distinct owner ids of all
        /// teams.
        /// </summary>
        private static IEnumerable<int> BuildPrincipalMembership(ICommonReader snapshotReader, ICommonWriter commonWriter, HashSet<TeamPrincipal> teamsPrincipalsById, IReadOnlyDictionary<string, int> teamAadToInternalId)
        {
            var teamOwnersIds = new List<int>();
            var principalMemberships = snapshotReader.GetPrincipalMemberships().ToList();
            bool teamOwnersBuilded = false;
            using (var teamOwnerConsumer = commonWriter.GetTeamOwnerConsumer())
            {
                foreach (var teamPrincipal in teamsPrincipalsById)
                {
                    if (teamPrincipal.Type == PrincipalType.AadGroupOwners && teamAadToInternalId.ContainsKey(teamPrincipal.AadId))
                    {
                        var teamId = teamAadToInternalId[teamPrincipal.AadId];
                        // Membership rows are matched on ParentId equal to the owners principal's
                        // Id; each ChildId becomes one owner entry.
                        var teamOwners = principalMemberships.Where(principalMembership => principalMembership.ParentId == teamPrincipal.Id).Select(si => new TeamOwner(teamId, si.ChildId)).Distinct().ToList();
                        teamOwnerConsumer.Put(teamOwners);
                        teamOwnersIds.AddRange(teamOwners.Select(si => si.OwnerId));
                        teamOwnersBuilded = true;
                    }
                }

                // Same as the empty team list: the owner consumer always receives at least one
                // Put.
                if (!teamOwnersBuilded)
                {
                    teamOwnerConsumer.Put(new List<TeamOwner>());
                }
            }
            return teamOwnersIds.Distinct();
        }

        private static void WriteTeamsPrincipals(IEnumerable<TeamPrincipal> teamPrincipals, ICommonWriter commonWriter)
        {
            using (var principalsConsumer = commonWriter.GetPrincipalConsumer())
            {
                principalsConsumer.Put(teamPrincipals);
            }
        }

        private static void WriteReportCommonData(IConsumer<Team> teamConsumer, TeamReportInfo teamReportContext)
        {
            // Only TeamAadId's value is kept; the other checks run only for their throw. Because
            // this runs after WriteTeamData, a team with an empty TeamEmail already has its
            // per-team data written when the exception leaves CreateTeamsReport.
            var teamAadId = Throw.IfNullOrEmptyElseReturn(teamReportContext.TeamAadId, "Internal error. TeamAadId can't be empty");
            Throw.IfNullOrEmptyElseReturn(teamReportContext.TeamUrl, "Invalid teamReportContext. TeamUrl can't be empty");
            Throw.IfNullOrEmptyElseReturn(teamReportContext.TeamName, "Invalid teamReportContext. TeamName can't be empty");
            Throw.IfNullOrEmptyElseReturn(teamReportContext.TeamEmail, "Invalid teamReportContext. TeamEmail can't be empty");
            teamConsumer.Put(new Team(teamReportContext.TeamId, teamReportContext.TeamName, teamReportContext.TeamUrl, teamReportContext.TeamEmail, teamReportContext.TeamAadId));
        }

        /// <summary>
        /// Three consumers are opened and disposed one after another, each getting one collection
        /// from the processed result.
        /// </summary>
        private static void WriteTeamData(ITeamWriter teamWriter, TeamReportInfo teamReportContext)
        {
            using (var objectsConsumer = teamWriter.GetTeamsObjectConsumer())
            {
                objectsConsumer.Put(teamReportContext.Objects);
            }

            using (var permissionConsumer = teamWriter.GetEffectivePrincipalPermissionConsumer())
            {
                permissionConsumer.Put(teamReportContext.Permissions);
            }

            using (var sharingInformationConsumer = teamWriter.GetTeamObjectSharedByConsumer())
            {
                sharingInformationConsumer.Put(teamReportContext.SharedBy);
            }
        }
    }
}
