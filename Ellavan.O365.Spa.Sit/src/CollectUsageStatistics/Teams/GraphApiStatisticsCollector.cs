/*
 * Reads a team's members and owners from Microsoft Graph by fetching every page through
 * GraphObjectsHelper and keeping only enabled accounts. The LINQ filtering is deferred until the
 * caller enumerates the result, so errors raised during enumeration reach the caller's code;
 * TeamsStatisticsCollector materializes the owner list inside its try block for this reason.
 */
using Common.Logging;
using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.AzureApi.GraphApi.Helpers;
using Ellavan.O365.Spa.Sit.Collect.GraphApi;
using Ellavan.O365.Spa.Sit.Collect.GraphApi.Model;
using Ellavan.Spa.Common;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.CollectUsageStatistics.Teams
{
    internal sealed class GraphApiStatisticsCollector : IGraphApiStatisticsCollector
    {
        private readonly MsGraphApiConnection _apiConnection;
        private readonly GraphObjectsHelper _objectsHelper;

        public GraphApiStatisticsCollector(MsGraphApiConnection apiConnection, ILog logger)
        {
            _apiConnection = apiConnection;
            // Each collector creates its own helper, which uses the logger passed in here.
            _objectsHelper = new GraphObjectsHelper(logger);
        }

        /// <inheritdoc />
        public IEnumerable<TeamMember> GetEnabledUsers(string teamId, CancellationToken ct)
        {
            var users = _objectsHelper.GetAllPages<TeamMember>(_apiConnection, RequestPaths.GetMembersIds(teamId), ct);

            // Accounts that are not enabled are dropped here, so they never reach the member and
            // guest counts.
            return users.Where(u => u.AccountEnabled);
        }

        /// <inheritdoc />
        public IEnumerable<string> GetTeamOwnerIds(string teamId, CancellationToken ct)
        {
            var owners = _objectsHelper.GetAllPages<TeamOwner>(_apiConnection, RequestPaths.GetOwnerIds(teamId), ct);

            return owners
                .Where(o => o.AccountEnabled)
                .Select(o => o.Id);
        }
    }
}
