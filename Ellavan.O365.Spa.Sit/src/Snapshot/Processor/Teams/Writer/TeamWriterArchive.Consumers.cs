// Written from its interface and the other half of this class: the consumers, each the source writer's decorated so that its file is copied into the archive at its TeamPath, lost from the file.
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Team;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    partial class TeamWriterArchive
    {
        public IDisposableConsumer<EffectivePrincipalPermission> GetEffectivePrincipalPermissionConsumer() => DecorateArchiveConsumer(writerSource.GetEffectivePrincipalPermissionConsumer(), teamPath.EffectivePrincipalPermission);

        public IDisposableConsumer<TeamsObject> GetTeamsObjectConsumer() => DecorateArchiveConsumer(writerSource.GetTeamsObjectConsumer(), teamPath.TeamsObject);

        public IDisposableConsumer<TeamObjectSharedBy> GetTeamObjectSharedByConsumer() => DecorateArchiveConsumer(writerSource.GetTeamObjectSharedByConsumer(), teamPath.TeamObjectSharedBy);
    }
}
