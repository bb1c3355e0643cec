/*
 * Defines the sink side of a per-site-collection snapshot: each getter returns an
 * IDisposableConsumer for one record type, from users and groups through permissions, memberships
 * and the two metrics types.
 */
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    internal interface ISiteCollectionWriter
    {
        /// <summary>
        /// Takes plain int values rather than entity objects, as do the two sharing consumers at
        /// the end.
        /// </summary>
        IDisposableConsumer<int> GetEmptyGroupIdConsumer();

        IDisposableConsumer<SPUser> GetUserConsumer();

        IDisposableConsumer<SPGroup> GetGroupConsumer();

        IDisposableConsumer<SPObject> GetObjectConsumer();

        IDisposableConsumer<Administrator> GetAdministratorConsumer();

        IDisposableConsumer<SPGroupPermission> GetGroupPermissionConsumer();

        IDisposableConsumer<SPGroupMembership> GetGroupMembershipConsumer();

        IDisposableConsumer<PrincipalPermissions> GetPrincipalPermissionConsumer();

        IDisposableConsumer<PreSiteCollectionMetrics> GetMetricsConsumer();

        IDisposableConsumer<PostSiteCollectionMetrics> GetPostMetricsConsumer();

        IDisposableConsumer<int> GetAnonymousSharedSitesConsumer();

        IDisposableConsumer<int> GetEveryoneSharedObjectsConsumer();
    }
}
