/*
 * Pages through a Teams snapshot, one batch of team nodes per call, keeping the enumerator between
 * calls on the same handler instance. When the incoming cookie differs from the last one seen, the
 * snapshot is reloaded and enumeration restarts from the cookie's LastAccessed team; otherwise the
 * existing enumerator simply continues.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureStateInTimeDataProvider;

sealed class TeamsCommandHandler : StateInTimeCommandHandlerBase
{
    IEnumerator<Team> teamsEnumerator = null;
    TeamsSnapshot snapshot = null;
    private StateInTimeCookie lastCookie;
    private static readonly TeamNodeBuilder nodeBuilder = new TeamNodeBuilder();

    protected override IEnumerable<IACNode> ReadNodes(StateInTimeCookie cookie, int batchSize)
    {
        List<IACNode> result = new List<IACNode>();

        if (!cookie.Equals(lastCookie))
        {
            teamsEnumerator = null;
            snapshot = SnapshotLoader.GetTeamsSnapshot(cookie.Session, cookie.ScopeItem);
            // A missing snapshot leaves the enumerator null, so an empty batch is returned and
            // paging ends.
            if (snapshot != null)
            {
                if (cookie.LastAccessed != Guid.Empty)
                    teamsEnumerator = snapshot.Teams.TakeAfter(x => x.ObjectId != cookie.LastAccessed).GetEnumerator();
                else
                    teamsEnumerator = snapshot.Teams.GetEnumerator();
            }
        }

        if (teamsEnumerator != null)
        {
            for (int i = 0; i < batchSize; i++)
            {
                if (!teamsEnumerator.MoveNext())
                    break;
                result.Add(nodeBuilder.CreateTeamNode(teamsEnumerator.Current, snapshot));
                // Keeping the last team's ID in the cookie lets a reload pick up from this
                // position.
                cookie.LastAccessed = teamsEnumerator.Current.ObjectId;
            }
        }

        lastCookie = cookie;

        return result;

    }
}
