/*
 * Counts distinct enabled owners, members and guests across a set of teams by asking the Graph
 * statistics collector about each site's team and merging the returned ids into hash sets, so a
 * user found in several teams counts once. The metric flags given to the constructor decide which
 * lists are fetched. A failure for one team is logged and that team is skipped. A count is set to
 * InvalidCountValue when no team returned data for it, including when the metric was not
 * requested. Cancellation is checked once per site before its team is queried.
 */
using Common.Logging;
using Ellavan.O365.Spa.Sit.Collect.GraphApi.Model;
using Ellavan.O365.Spa.Sit.CollectUsageStatistics.Teams;
using Ellavan.O365.Spa.Sit.CollectUsageStatistics.Teams.Model;
using Ellavan.O365.Spa.Sit.Properties;
using Ellavan.Spa.Common;
using static Ellavan.Spa.Common.Sit.Config.UsageStatisticsConfiguration;
using System;
using System.Collections.Generic;
using System.Linq;
using SiteInfo = Ellavan.O365.Spa.Sit.Collect.ObjectModel.SiteInfo;

namespace Ellavan.O365.Spa.Sit.Collect
{
    internal sealed class TeamsStatisticsCollector
    {
        /// <summary>
        /// Marks a count that could not be produced: the metric was not requested, or every team's
        /// request for it failed.
        /// </summary>
        public static readonly int InvalidCountValue = -1;
        private static readonly ILog Log = LogManager.GetLogger<TeamsStatisticsCollector>();

        private readonly IGraphApiStatisticsCollector _graphStatCollector;
        private readonly TeamsMetrics _metricsToCollect;

        public TeamsStatisticsCollector(IGraphApiStatisticsCollector siteGraphCollector, TeamsMetrics metricsToCollect)
        {
            _graphStatCollector = siteGraphCollector;
            _metricsToCollect = metricsToCollect;
        }

        /// <summary>
        /// Worked example: with only MembersCount requested and two sites whose teams return
        /// members {a, b} and {b, c}, the result has 3 members, 0 guests (the shared user flag is
        /// set, so the empty guest set is counted) and -1 owners.
        /// </summary>
        public CollectedTeamsStatistics CollectTeamsStatistics(IReadOnlyCollection<SiteInfo> allSites, CancellationToken ct)
        {
            // An empty site list returns zeros, not InvalidCountValue, even for metrics that were
            // not requested.
            if (!allSites.Any())
            {
                return new CollectedTeamsStatistics(0, 0, 0);
            }

            // Flag test on the metrics value: each bit that is set enables one kind of lookup.
            var collectMembers = (_metricsToCollect & TeamsMetrics.MembersCount) != 0;
            var collectGuests = (_metricsToCollect & TeamsMetrics.GuestUsersCount) != 0;
            var collectOwners = (_metricsToCollect & TeamsMetrics.OwnersCount) != 0;

            // One flag covers both members and guests, because both come from a single user
            // enumeration per team.
            var allUserStatistics = false;
            var ownersStatsSuccess = false;
            // Hash sets remove duplicates when the same user id comes back from more than one
            // team.
            var allMembers = new HashSet<string>();
            var allGuests = new HashSet<string>();
            var owners = new HashSet<string>();

            foreach (var site in allSites)
            {
                ct.ThrowIfCancellationRequested();

                if (TryGetOwnerHashCodes(collectOwners, site.TeamId, ct, out var ownerIds))
                {
                    owners.AddRange(ownerIds);
                    ownersStatsSuccess = true;
                }

                if (TryGetAllUsers(collectMembers, collectGuests, site.TeamId, ct, out var members, out var guests))
                {
                    allMembers.AddRange(members);
                    allGuests.AddRange(guests);
                    allUserStatistics = true;
                }
            }
            
            // The constructor takes guests first, then members, then owners.
            return new CollectedTeamsStatistics(
                allUserStatistics ? allGuests.Count : InvalidCountValue,
                allUserStatistics ? allMembers.Count : InvalidCountValue,
                ownersStatsSuccess ? owners.Count : InvalidCountValue);
        }

        /// <summary>
        /// Members and guests are split from one enumeration of enabled users, and users of any
        /// other type are ignored. Returns false without calling Graph when neither kind is
        /// requested. On an exception the sets may be partly filled, but the false result makes the
        /// caller discard them.
        /// </summary>
        private bool TryGetAllUsers(bool getMembers, bool getGuests, string teamId, CancellationToken ct, out HashSet<string> userHashCodes, out HashSet<string> guests)
        {
            userHashCodes = new HashSet<string>();
            guests = new HashSet<string>();
            if (!getMembers && !getGuests)
            {
                return false;
            }

            try
            {
                foreach (var user in _graphStatCollector.GetEnabledUsers(teamId, ct))
                {
                    if (getMembers && user.UserType == UserType.Member)
                    {
                        userHashCodes.Add(user.Id);
                        // Skips the guest test once a user has been counted as a member.
                        continue;
                    }

                    if (getGuests && user.UserType == UserType.Guest)
                    {
                        guests.Add(user.Id);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error($"{Resources.ErrorOccuredDuringGettingUsers}.", e);
            }

            return false;
        }

        /// <summary>
        /// Returns an empty list and false when owners are not requested or the lookup throws, so
        /// the caller adds nothing for that team.
        /// </summary>
        private bool TryGetOwnerHashCodes(bool collectOwners, string teamId, CancellationToken ct, out IEnumerable<string> ownersHashCodes)
        {
            if (collectOwners)
            {
                try
                {
                    // The sequence is enumerated here, so errors raised while reading it are
                    // caught by this try.
                    ownersHashCodes = _graphStatCollector.GetTeamOwnerIds(teamId, ct).ToList();
                    return true;
                }
                catch (Exception e)
                {
                    Log.Error($"{Resources.ErrorOccuredDuringGettingUsers}.", e);
                }
            }

            ownersHashCodes = new List<string>();
            return false;
        }
    }
}
