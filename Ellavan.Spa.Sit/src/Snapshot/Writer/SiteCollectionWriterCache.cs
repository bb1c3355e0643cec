/*
 * Wraps another site-collection writer so that each of its twelve consumer getters goes through a
 * LazyInitializationProvider built around the matching method of the wrapped writer. The
 * constructor only passes method groups as delegates, so no wrapped Get...Consumer method runs
 * while this object is being built. When those methods do run is decided by the provider. Each
 * public getter just returns its provider's Get() result, so the only state is the twelve
 * providers, and no checks are added beyond the constructor's null test.
 */
using System;
using Ellavan.Spa.Common;
using Ellavan.Common.Compression;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Administrator = Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection.Administrator;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    internal class SiteCollectionWriterCache : ISiteCollectionWriter
    {
        /// <summary>
        /// The three int providers share one type, so pairing one with the wrong getter would still
        /// compile. Each must stay matched to the wrapped method it was built from.
        /// </summary>
        private readonly IProvider<IDisposableConsumer<int>> emptyGroupIdProvider;
        private readonly IProvider<IDisposableConsumer<int>> cleanSitesProvider;
        /// <summary>
        /// Unlike the other providers this one is public, so code holding this object can call Get
        /// on it directly. It is built from the wrapped GetEveryoneSharedObjectsConsumer.
        /// </summary>
        public readonly IProvider<IDisposableConsumer<int>> everyoneSharedObjectsConsumer;
        

        private readonly IProvider<IDisposableConsumer<SPUser>> userProvider;
        private readonly IProvider<IDisposableConsumer<SPGroup>> groupProvider;
        private readonly IProvider<IDisposableConsumer<SPGroupMembership>> groupMembershipProvider;
        private readonly IProvider<IDisposableConsumer<SPGroupPermission>> groupPermissionProvider;
        private readonly IProvider<IDisposableConsumer<SPObject>> objectProvider;
        private readonly IProvider<IDisposableConsumer<PrincipalPermissions>> principalPermissionProvider;
        private readonly IProvider<IDisposableConsumer<Administrator>> administratorProvider;
        private readonly IProvider<IDisposableConsumer<PreSiteCollectionMetrics>> metricsProvider;
        private readonly IProvider<IDisposableConsumer<PostSiteCollectionMetrics>> postMetricsProvider;

        /// <summary>
        /// The null check must come first because the method-group conversions below bind to
        /// writer. Without it, a null writer would fail with a NullReferenceException that does not
        /// name the argument.
        /// </summary>
        public SiteCollectionWriterCache(ISiteCollectionWriter writer)
        {
            if (null == writer)
                throw new ArgumentNullException("writer");

            this.emptyGroupIdProvider = new LazyInitializationProvider<IDisposableConsumer<int>>(writer.GetEmptyGroupIdConsumer);
            // cleanSitesProvider is built from GetAnonymousSharedSitesConsumer and is read back
            // only by the getter of that name.
            this.cleanSitesProvider = new LazyInitializationProvider<IDisposableConsumer<int>>(writer.GetAnonymousSharedSitesConsumer);
            this.everyoneSharedObjectsConsumer = new LazyInitializationProvider<IDisposableConsumer<int>>(writer.GetEveryoneSharedObjectsConsumer);

            this.userProvider = new LazyInitializationProvider<IDisposableConsumer<SPUser>>(writer.GetUserConsumer);
            this.groupProvider = new LazyInitializationProvider<IDisposableConsumer<SPGroup>>(writer.GetGroupConsumer);
            this.groupMembershipProvider = new LazyInitializationProvider<IDisposableConsumer<SPGroupMembership>>(writer.GetGroupMembershipConsumer);
            this.groupPermissionProvider = new LazyInitializationProvider<IDisposableConsumer<SPGroupPermission>>(writer.GetGroupPermissionConsumer);
            this.objectProvider = new LazyInitializationProvider<IDisposableConsumer<SPObject>>(writer.GetObjectConsumer);
            this.principalPermissionProvider = new LazyInitializationProvider<IDisposableConsumer<PrincipalPermissions>>(writer.GetPrincipalPermissionConsumer);
            this.administratorProvider = new LazyInitializationProvider<IDisposableConsumer<Administrator>>(writer.GetAdministratorConsumer);
            this.metricsProvider = new LazyInitializationProvider<IDisposableConsumer<PreSiteCollectionMetrics>>(writer.GetMetricsConsumer);
            this.postMetricsProvider = new LazyInitializationProvider<IDisposableConsumer<PostSiteCollectionMetrics>>(writer.GetPostMetricsConsumer);
        }

        /// <summary>
        /// Whether repeated calls return the same consumer instance depends on
        /// LazyInitializationProvider, not on this method.
        /// </summary>
        public IDisposableConsumer<int> GetEmptyGroupIdConsumer()
        {
            return this.emptyGroupIdProvider.Get();
        }

        public IDisposableConsumer<SPUser> GetUserConsumer()
        {
            return this.userProvider.Get();
        }

        public IDisposableConsumer<SPGroup> GetGroupConsumer()
        {
            return this.groupProvider.Get();
        }

        public IDisposableConsumer<SPGroupMembership> GetGroupMembershipConsumer()
        {
            return this.groupMembershipProvider.Get();
        }

        public IDisposableConsumer<Administrator> GetAdministratorConsumer()
        {
            return this.administratorProvider.Get();
        }


        public IDisposableConsumer<SPGroupPermission> GetGroupPermissionConsumer()
        {
            return this.groupPermissionProvider.Get();
        }

        public IDisposableConsumer<SPObject> GetObjectConsumer()
        {
            return this.objectProvider.Get();
        }

        public IDisposableConsumer<PrincipalPermissions> GetPrincipalPermissionConsumer()
        {
            return this.principalPermissionProvider.Get();
        }

        public IDisposableConsumer<PreSiteCollectionMetrics> GetMetricsConsumer()
        {
            return this.metricsProvider.Get();
        }

        public IDisposableConsumer<PostSiteCollectionMetrics> GetPostMetricsConsumer()
        {
            return this.postMetricsProvider.Get();
        }

        /// <summary>
        /// Reads cleanSitesProvider, the provider built from the wrapped
        /// GetAnonymousSharedSitesConsumer.
        /// </summary>
        public IDisposableConsumer<int> GetAnonymousSharedSitesConsumer()
        {
            return this.cleanSitesProvider.Get();
        }

        public IDisposableConsumer<int> GetEveryoneSharedObjectsConsumer()
        {
            // Uses the public field, so this getter and direct callers of the field reach the same
            // provider.
            return this.everyoneSharedObjectsConsumer.Get();
        }
    }
}
