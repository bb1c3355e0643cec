// Written from its interface and the other half of this partial class: the list consumers of the thread-safe decorator, each the source's consumer wrapped by ThreadSafty, lost from the file.
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal partial class CommonWriterThreadSafe
    {
        public IDisposableConsumer<int> GetPrincipalsCanShareUsersConsumer() => ThreadSafty(this.source.GetPrincipalsCanShareUsersConsumer());

        public IDisposableConsumer<int> GetPrincipalsCanShareUsersAndAnonymousConsumer() => ThreadSafty(this.source.GetPrincipalsCanShareUsersAndAnonymousConsumer());

        public IDisposableConsumer<string> GetSharingDomainAllowListConsumer() => ThreadSafty(this.source.GetSharingDomainAllowListConsumer());

        public IDisposableConsumer<string> GetSharingDomainBlockListConsumer() => ThreadSafty(this.source.GetSharingDomainBlockListConsumer());

        public IDisposableConsumer<Level> GetLevelsConsumer() => ThreadSafty(this.source.GetLevelsConsumer());

        public IDisposableConsumer<Principal> GetPrincipalConsumer() => ThreadSafty(this.source.GetPrincipalConsumer());

        public IDisposableConsumer<SiteCollection> GetSiteCollecionConsumer() => ThreadSafty(this.source.GetSiteCollecionConsumer());

        public IDisposableConsumer<TransitPrincipal> GetTransitPrincipalConsumer() => ThreadSafty(this.source.GetTransitPrincipalConsumer());

        public IDisposableConsumer<PrincipalMembership> GetPrincipalMembershipConsumer() => ThreadSafty(this.source.GetPrincipalMembershipConsumer());

        public IDisposableConsumer<SnapshotProcessorInfo> GetUsedProcessorsConsumer() => ThreadSafty(this.source.GetUsedProcessorsConsumer());

        public IDisposableConsumer<PrincipalToSourceRelation> GetPrincipalToSourceRelationConsumer() => ThreadSafty(this.source.GetPrincipalToSourceRelationConsumer());

        public IDisposableConsumer<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSourceConsumer() => ThreadSafty(this.source.GetWindowsActiveDirectoryPrincipalSourceConsumer());
    }
}
