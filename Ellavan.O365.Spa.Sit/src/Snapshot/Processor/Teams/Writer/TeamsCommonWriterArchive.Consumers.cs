// Written from its interface and the other half of this class: the consumers, each the source writer's decorated so that its file is copied into the archive at its TeamCommonPath, lost from the file.
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    partial class TeamsCommonWriterArchive
    {
        public IDisposableConsumer<Team> GetTeamConsumer() => DecorateArchiveConsumer(writerSource.GetTeamConsumer(), dataPath.Team);

        public IDisposableConsumer<TeamPrincipal> GetPrincipalConsumer() => DecorateArchiveConsumer(writerSource.GetPrincipalConsumer(), dataPath.TeamPrincipal);

        public IDisposableConsumer<TeamOwner> GetTeamOwnerConsumer() => DecorateArchiveConsumer(writerSource.GetTeamOwnerConsumer(), dataPath.TeamOwner);
    }
}
