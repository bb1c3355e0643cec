/*
 * Adds archiving on top of another ISiteCollectionWriter. Each Get method takes the consumer that
 * the wrapped writer returns and hands it to Helper.DecorateArchive, along with the path property
 * for that record type, the zip archive stream, the lock policy and the snapshot id. All consumers
 * made by one instance share the same archive stream, lock policy and snapshot id, fixed at
 * construction. The wrapped writer's consumer is always created before DecorateArchive runs,
 * because it is an argument to that call.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Common.Compression;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    internal class SiteCollectionWriterArchive : ISiteCollectionWriter
    {
        /// <summary>
        /// The inner writer whose consumers get wrapped; this class does no formatting itself and
        /// only forwards its own path properties to DecorateArchive.
        /// </summary>
        private readonly ISiteCollectionWriter _decoratedSiteCollectionWriter;
        private readonly SiteCollectionPath _scp;
        private readonly ZipArchiveStream _zipFolder;
        private readonly ILockPolicy _lockPolicy;
        private readonly string _snapshotId;

        /// <summary>
        /// Each argument passes through a Throw helper before it is stored; snapshotId alone uses
        /// the IfNullOrEmpty variant rather than IfNull.
        /// </summary>
        public SiteCollectionWriterArchive(ISiteCollectionWriter siteCollectionWriter, SiteCollectionPath scp, ZipArchiveStream zipFolder, ILockPolicy lockPolicy, string snapshotId)
        {
            _decoratedSiteCollectionWriter = Throw.IfNullElseReturn(siteCollectionWriter, "\u0002?<L");
            _scp = Throw.IfNullElseReturn(scp, "\u0002?<A");
            _zipFolder = Throw.IfNullElseReturn(zipFolder, "\u0002?<L2/");
            _lockPolicy = Throw.IfNullElseReturn(lockPolicy, "\u0002\0065=@\u00023024");
            _snapshotId = Throw.IfNullOrEmptyElseReturn(snapshotId, "\0014;<84=57D068");
        }

        /// <summary>
        /// Every method passes arguments in the same order: the inner consumer first, then the
        /// matching path property, archive stream, lock policy and snapshot id.
        /// </summary>
        public IDisposableConsumer<int> GetEmptyGroupIdConsumer() { return Common.Sit.Snapshot.Writer.Helper.DecorateArchive<int>(_decoratedSiteCollectionWriter.GetEmptyGroupIdConsumer(), _scp.EmptyGroups, _zipFolder, _lockPolicy, _snapshotId); }

        public IDisposableConsumer<SPUser> GetUserConsumer() { return Common.Sit.Snapshot.Writer.Helper.DecorateArchive<SPUser>(_decoratedSiteCollectionWriter.GetUserConsumer(), _scp.SPUser, _zipFolder, _lockPolicy, _snapshotId); }

        public IDisposableConsumer<SPGroup> GetGroupConsumer() { return Common.Sit.Snapshot.Writer.Helper.DecorateArchive<SPGroup>(_decoratedSiteCollectionWriter.GetGroupConsumer(), _scp.SPGroup, _zipFolder, _lockPolicy, _snapshotId); }

        public IDisposableConsumer<SPGroupMembership> GetGroupMembershipConsumer() { return Common.Sit.Snapshot.Writer.Helper.DecorateArchive<SPGroupMembership>(_decoratedSiteCollectionWriter.GetGroupMembershipConsumer(), _scp.SPGroupMembership, _zipFolder, _lockPolicy, _snapshotId); }

        public IDisposableConsumer<Administrator> GetAdministratorConsumer() { return Common.Sit.Snapshot.Writer.Helper.DecorateArchive<Administrator>(_decoratedSiteCollectionWriter.GetAdministratorConsumer(), _scp.Administrator, _zipFolder, _lockPolicy, _snapshotId); }

        public IDisposableConsumer<SPGroupPermission> GetGroupPermissionConsumer() { return Common.Sit.Snapshot.Writer.Helper.DecorateArchive<SPGroupPermission>(_decoratedSiteCollectionWriter.GetGroupPermissionConsumer(), _scp.SPGroupPermission, _zipFolder, _lockPolicy, _snapshotId); }

        public IDisposableConsumer<SPObject> GetObjectConsumer() { return Common.Sit.Snapshot.Writer.Helper.DecorateArchive<SPObject>(_decoratedSiteCollectionWriter.GetObjectConsumer(), _scp.SPObject, _zipFolder, _lockPolicy, _snapshotId); }

        public IDisposableConsumer<PrincipalPermissions> GetPrincipalPermissionConsumer() { return Common.Sit.Snapshot.Writer.Helper.DecorateArchive<PrincipalPermissions>(_decoratedSiteCollectionWriter.GetPrincipalPermissionConsumer(), _scp.PrincipalPermissions, _zipFolder, _lockPolicy, _snapshotId); }

        /// <summary>
        /// Implemented explicitly, so it is reachable only through an ISiteCollectionWriter
        /// reference, not through a SiteCollectionWriterArchive variable. The inner consumer passed
        /// in is whatever the inner writer's GetMetricsConsumer returns, including any decorator
        /// that writer adds.
        /// </summary>
        IDisposableConsumer<PreSiteCollectionMetrics> ISiteCollectionWriter.GetMetricsConsumer() { return Common.Sit.Snapshot.Writer.Helper.DecorateArchive<PreSiteCollectionMetrics>(_decoratedSiteCollectionWriter.GetMetricsConsumer(), _scp.Metric, _zipFolder, _lockPolicy, _snapshotId); }

        public IDisposableConsumer<PostSiteCollectionMetrics> GetPostMetricsConsumer() { return Common.Sit.Snapshot.Writer.Helper.DecorateArchive<PostSiteCollectionMetrics>(_decoratedSiteCollectionWriter.GetPostMetricsConsumer(), _scp.PostMetric, _zipFolder, _lockPolicy, _snapshotId); }

        public IDisposableConsumer<int> GetAnonymousSharedSitesConsumer() { return Common.Sit.Snapshot.Writer.Helper.DecorateArchive<int>(_decoratedSiteCollectionWriter.GetAnonymousSharedSitesConsumer(), _scp.AnonymousSharedSites, _zipFolder, _lockPolicy, _snapshotId); }

        /// <summary>
        /// The three int consumers differ only in which path property they pass: EmptyGroups,
        /// AnonymousSharedSites or EveryoneSharedObjects.
        /// </summary>
        public IDisposableConsumer<int> GetEveryoneSharedObjectsConsumer() { return Common.Sit.Snapshot.Writer.Helper.DecorateArchive<int>(_decoratedSiteCollectionWriter.GetEveryoneSharedObjectsConsumer(), _scp.EveryoneSharedObjects, _zipFolder, _lockPolicy, _snapshotId); }
    }
}
