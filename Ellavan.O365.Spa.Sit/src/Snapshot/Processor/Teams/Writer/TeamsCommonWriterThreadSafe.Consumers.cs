// Written from its interface and the other half of this class: the consumers, each the inner writer's made thread-safe, lost from the file.
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    partial class TeamsCommonWriterThreadSafe
    {
        public IDisposableConsumer<Team> GetTeamConsumer() => GetDisposableConsumer(commonWriter.GetTeamConsumer());

        public IDisposableConsumer<TeamPrincipal> GetPrincipalConsumer() => GetDisposableConsumer(commonWriter.GetPrincipalConsumer());

        public IDisposableConsumer<TeamOwner> GetTeamOwnerConsumer() => GetDisposableConsumer(commonWriter.GetTeamOwnerConsumer());
    }
}
