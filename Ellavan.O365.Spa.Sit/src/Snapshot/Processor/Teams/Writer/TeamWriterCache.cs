/*
 * Puts a cache in front of another team writer, with one provider per record type. Each Get method
 * returns whatever its LazyInitializationDisposableProvider yields. The providers receive the
 * inner writer's Get methods as factories, so the inner writer creates consumers only when a
 * provider calls them. Disposal releases the providers before the inner writer.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Team;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    class TeamWriterCache : ITeamWriter
    {
        private readonly ITeamWriter teamWriter;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<TeamsObject>> teamsObjectProvider;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<TeamObjectSharedBy>> teamObjectSharedByProvider;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<EffectivePrincipalPermission>> effectivePrincipalPermissionProvider;

        public TeamWriterCache(ITeamWriter teamWriter)
        {
            this.teamWriter = Throw.IfNullElseReturn(teamWriter, nameof(teamWriter));

            // The method groups bind to the constructor argument, which is the same instance
            // stored in teamWriter.
            teamsObjectProvider = new LazyInitializationDisposableProvider<IDisposableConsumer<TeamsObject>>(teamWriter.GetTeamsObjectConsumer);
            teamObjectSharedByProvider = new LazyInitializationDisposableProvider<IDisposableConsumer<TeamObjectSharedBy>>(teamWriter.GetTeamObjectSharedByConsumer);
            effectivePrincipalPermissionProvider = new LazyInitializationDisposableProvider<IDisposableConsumer<EffectivePrincipalPermission>>(teamWriter.GetEffectivePrincipalPermissionConsumer);
        }

        public IDisposableConsumer<EffectivePrincipalPermission> GetEffectivePrincipalPermissionConsumer() =>
            effectivePrincipalPermissionProvider.Get();


        public IDisposableConsumer<TeamsObject> GetTeamsObjectConsumer() =>
            teamsObjectProvider.Get();

        public IDisposableConsumer<TeamObjectSharedBy> GetTeamObjectSharedByConsumer() =>
            teamObjectSharedByProvider.Get();


        /// <summary>
        /// The providers are disposed before the inner writer, so their consumers are released
        /// while the writer that produced them is still alive.
        /// </summary>
        public void Dispose()
        {
            effectivePrincipalPermissionProvider.Dispose();
            teamsObjectProvider.Dispose();
            teamObjectSharedByProvider.Dispose();
            teamWriter.Dispose();
        }
    }
}
