/*
 * Reads group membership for statistics: the enabled users and the owner ids of one group id, with
 * each call taking a cancellation token.
 */
using Ellavan.O365.Spa.Sit.Collect.GraphApi.Model;
using Ellavan.Spa.Common;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.CollectUsageStatistics.Teams
{
    internal interface IGraphApiStatisticsCollector
    {
        IEnumerable<TeamMember> GetEnabledUsers(string groupId, CancellationToken cts);
        IEnumerable<string> GetTeamOwnerIds(string groupId, CancellationToken cts);
    }
}
