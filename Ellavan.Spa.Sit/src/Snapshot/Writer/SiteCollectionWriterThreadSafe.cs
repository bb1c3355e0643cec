/*
 * Wraps another site-collection writer and returns each of its twelve consumers inside a
 * DisposableConsumerThreadSafeDecorator. Every getter first asks the wrapped writer for its
 * consumer, then builds a new decorator around it. Each call therefore yields a distinct wrapper
 * object, even when the wrapped writer returns the same consumer twice. The only state is the
 * wrapped writer, and nothing is cached here.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Administrator = Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection.Administrator;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    internal class SiteCollectionWriterThreadSafe : ISiteCollectionWriter
    {
        /// <summary>
        /// Every getter forwards to this writer. It is set once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly ISiteCollectionWriter decoratee;

        public SiteCollectionWriterThreadSafe(ISiteCollectionWriter writer)
        {
            this.decoratee = Throw.IfNullElseReturn(writer, "writer");
        }

        /// <summary>
        /// The inner consumer is requested before the decorator is built, so an exception from the
        /// wrapped writer comes straight out of this call and no decorator is created.
        /// </summary>
        public IDisposableConsumer<int> GetEmptyGroupIdConsumer()
        {
            return new DisposableConsumerThreadSafeDecorator<int>(this.decoratee.GetEmptyGroupIdConsumer());
        }

        public IDisposableConsumer<SPUser> GetUserConsumer()
        {
            return new DisposableConsumerThreadSafeDecorator<SPUser>(this.decoratee.GetUserConsumer());
        }

        public IDisposableConsumer<SPGroup> GetGroupConsumer()
        {
            return new DisposableConsumerThreadSafeDecorator<SPGroup>(this.decoratee.GetGroupConsumer());
        }

        public IDisposableConsumer<SPGroupMembership> GetGroupMembershipConsumer()
        {
            return new DisposableConsumerThreadSafeDecorator<SPGroupMembership>(this.decoratee.GetGroupMembershipConsumer());
        }

        public IDisposableConsumer<Administrator> GetAdministratorConsumer()
        {
            return new DisposableConsumerThreadSafeDecorator<Administrator>(this.decoratee.GetAdministratorConsumer());
        }

        public IDisposableConsumer<SPGroupPermission> GetGroupPermissionConsumer()
        {
            return new DisposableConsumerThreadSafeDecorator<SPGroupPermission>(this.decoratee.GetGroupPermissionConsumer());
        }

        public IDisposableConsumer<SPObject> GetObjectConsumer()
        {
            return new DisposableConsumerThreadSafeDecorator<SPObject>(this.decoratee.GetObjectConsumer());
        }

        public IDisposableConsumer<PrincipalPermissions> GetPrincipalPermissionConsumer()
        {
            return new DisposableConsumerThreadSafeDecorator<PrincipalPermissions>(this.decoratee.GetPrincipalPermissionConsumer());
        }

        public IDisposableConsumer<PreSiteCollectionMetrics> GetMetricsConsumer()
        {
            return new DisposableConsumerThreadSafeDecorator<PreSiteCollectionMetrics>(this.decoratee.GetMetricsConsumer());
        }

        public IDisposableConsumer<PostSiteCollectionMetrics> GetPostMetricsConsumer()
        {
            return new DisposableConsumerThreadSafeDecorator<PostSiteCollectionMetrics>(this.decoratee.GetPostMetricsConsumer());
        }

        public IDisposableConsumer<int> GetAnonymousSharedSitesConsumer()
        {
            return new DisposableConsumerThreadSafeDecorator<int>(this.decoratee.GetAnonymousSharedSitesConsumer());
        }

        /// <summary>
        /// Two threads calling a getter get separate decorators. Whether they serialize against
        /// each other depends on how DisposableConsumerThreadSafeDecorator guards an inner consumer
        /// they share.
        /// </summary>
        public IDisposableConsumer<int> GetEveryoneSharedObjectsConsumer()
        {
            return new DisposableConsumerThreadSafeDecorator<int>(this.decoratee.GetEveryoneSharedObjectsConsumer());
        }
    }
}
