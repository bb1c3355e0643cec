/*
 * Builds a team report from a collection date, a site list and a snapshot reader, and exposes
 * principal id lists and an AAD-to-internal id map.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams
{
    interface ITeamProcessor
    {
        /// <summary>
        /// The reader argument is the whole snapshot, so per-site readers can be opened from it by
        /// id.
        /// </summary>
        TeamReportInfo Process(string collectionDate, List<Snapshot.Entity.Common.SiteCollection> sites, ISnapshotReader readerFactoryObject);

        List<int> AllTeamsEffectivePrincipalIds { get; }

        List<int> AllTeamsSharedByPrincipalIds { get; }

        Dictionary<string, int> TeamAadIdToInternalIdMap { get; }
    }
}
