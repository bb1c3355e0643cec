// Written from its interface and the other half of this class: the consumers, each the inner writer's made thread-safe, lost from the file.
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Team;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    partial class TeamWriterThreadSafe
    {
        public IDisposableConsumer<EffectivePrincipalPermission> GetEffectivePrincipalPermissionConsumer() => GetThreadSafeConsumer(teamWriter.GetEffectivePrincipalPermissionConsumer());

        public IDisposableConsumer<TeamsObject> GetTeamsObjectConsumer() => GetThreadSafeConsumer(teamWriter.GetTeamsObjectConsumer());

        public IDisposableConsumer<TeamObjectSharedBy> GetTeamObjectSharedByConsumer() => GetThreadSafeConsumer(teamWriter.GetTeamObjectSharedByConsumer());
    }
}
