// Written from its interface and the other half of this partial class: the list consumers, each made after its file is copied into the archive (CopyToArchiveAndGet), as the setters do, lost from the file.
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal partial class CommonWriterArchiveOnRootObjectDispose
    {
        public IDisposableConsumer<int> GetPrincipalsCanShareUsersConsumer()
        {
            ThrowIfDisposed();
            return CopyToArchiveAndGet(writer.GetPrincipalsCanShareUsersConsumer, path.PrincipalCanShareUsers);
        }

        public IDisposableConsumer<int> GetPrincipalsCanShareUsersAndAnonymousConsumer()
        {
            ThrowIfDisposed();
            return CopyToArchiveAndGet(writer.GetPrincipalsCanShareUsersAndAnonymousConsumer, path.PrincipalCanShareUsersAndAnonymous);
        }

        public IDisposableConsumer<string> GetSharingDomainAllowListConsumer()
        {
            ThrowIfDisposed();
            return CopyToArchiveAndGet(writer.GetSharingDomainAllowListConsumer, path.SharingDomainAllowList);
        }

        public IDisposableConsumer<string> GetSharingDomainBlockListConsumer()
        {
            ThrowIfDisposed();
            return CopyToArchiveAndGet(writer.GetSharingDomainBlockListConsumer, path.SharingDomainBlockList);
        }

        public IDisposableConsumer<Level> GetLevelsConsumer()
        {
            ThrowIfDisposed();
            return CopyToArchiveAndGet(writer.GetLevelsConsumer, path.Level);
        }

        public IDisposableConsumer<Principal> GetPrincipalConsumer()
        {
            ThrowIfDisposed();
            return CopyToArchiveAndGet(writer.GetPrincipalConsumer, path.Principal);
        }

        public IDisposableConsumer<SiteCollection> GetSiteCollecionConsumer()
        {
            ThrowIfDisposed();
            return CopyToArchiveAndGet(writer.GetSiteCollecionConsumer, path.SiteCollection);
        }

        public IDisposableConsumer<TransitPrincipal> GetTransitPrincipalConsumer()
        {
            ThrowIfDisposed();
            return CopyToArchiveAndGet(writer.GetTransitPrincipalConsumer, path.TransitPrincipal);
        }

        public IDisposableConsumer<PrincipalMembership> GetPrincipalMembershipConsumer()
        {
            ThrowIfDisposed();
            return CopyToArchiveAndGet(writer.GetPrincipalMembershipConsumer, path.PrincipalMembership);
        }

        public IDisposableConsumer<SnapshotProcessorInfo> GetUsedProcessorsConsumer()
        {
            ThrowIfDisposed();
            return CopyToArchiveAndGet(writer.GetUsedProcessorsConsumer, path.UsedProcessors);
        }

        public IDisposableConsumer<PrincipalToSourceRelation> GetPrincipalToSourceRelationConsumer()
        {
            ThrowIfDisposed();
            return CopyToArchiveAndGet(writer.GetPrincipalToSourceRelationConsumer, path.PrincipalToSourceRelations);
        }

        public IDisposableConsumer<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSourceConsumer()
        {
            ThrowIfDisposed();
            return CopyToArchiveAndGet(writer.GetWindowsActiveDirectoryPrincipalSourceConsumer, path.WindowsActiveDirectoryPrincipalSources);
        }
    }
}
