/*
 * Wraps an inner common writer so that each of its three entity consumers (teams, principals and
 * owners) is requested through a lazy provider built on the inner writer's factory method. Tenant
 * and snapshot info calls pass straight through to the inner writer. Disposal releases the
 * providers before the inner writer they draw from.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    internal class TeamsCommonWriterCache : ICommonWriter
    {
        public TeamsCommonWriterCache(ICommonWriter commonWriter)
        {
            this.commonWriter = Throw.IfNullElseReturn(commonWriter, nameof(commonWriter));
            // The method groups are passed as delegates, so the inner factories are not called
            // here; the provider decides when to call them.
            teams = new LazyInitializationDisposableProvider<IDisposableConsumer<Team>>(commonWriter.GetTeamConsumer);
            principals = new LazyInitializationDisposableProvider<IDisposableConsumer<TeamPrincipal>>(commonWriter
                .GetPrincipalConsumer);
            owners = new LazyInitializationDisposableProvider<IDisposableConsumer<TeamOwner>>(commonWriter
                .GetTeamOwnerConsumer);
        }

        public void SetTenant(Tenant tenant) => commonWriter.SetTenant(tenant);
        public void SetSnapshotInfo(SnapshotInfo snapshotInfo) => commonWriter.SetSnapshotInfo(snapshotInfo);
        public IDisposableConsumer<Team> GetTeamConsumer() => teams.Get();
        public IDisposableConsumer<TeamPrincipal> GetPrincipalConsumer() => principals.Get();
        public IDisposableConsumer<TeamOwner> GetTeamOwnerConsumer() => owners.Get();

        public void Dispose()
        {
            // Disposing the providers before commonWriter lets anything they obtained from it
            // close while commonWriter is still open.
            principals.Dispose();
            teams.Dispose();
            owners.Dispose();
            commonWriter.Dispose();
        }

        private readonly ICommonWriter commonWriter;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<Team>> teams;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<TeamPrincipal>> principals;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<TeamOwner>> owners;
    }
}
