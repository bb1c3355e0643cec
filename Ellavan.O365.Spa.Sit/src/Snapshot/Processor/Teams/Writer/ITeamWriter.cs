/*
 * Writes one team's report data through three disposable consumers: effective principal
 * permissions, teams objects, and TeamObjectSharedBy records.
 */
using System;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Team;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    interface ITeamWriter : IDisposable
    {

        IDisposableConsumer<EffectivePrincipalPermission> GetEffectivePrincipalPermissionConsumer();

        IDisposableConsumer<TeamsObject> GetTeamsObjectConsumer();

        IDisposableConsumer<TeamObjectSharedBy> GetTeamObjectSharedByConsumer();
    }
}
