/*
 * Wraps collector sessions so that work runs inside an impersonation context built from a token
 * creation policy, and passes that same policy on to the container sessions objects it decorates.
 */
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Sessions.Catalog.Decorator;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Extended;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Extended.Decorator;

namespace Ellavan.Common.Sit.Sessions.CollectorSessions.Extended.Decorator
{
    internal class
        CollectorSessionsExtendedImpersonationDecorator : CatalogImpersonationDecorator<ContainerKey,
            IContainerSessionsExtended>, ICollectorSessionsExtended
    {
        private readonly ICollectorSessionsExtended _collectorSessions;

        public CollectorSessionsExtendedImpersonationDecorator(ICollectorSessionsExtended collectorSessions,
            ICreationPolicy<ImpersonationToken> tokenCreationPolicy) : base(collectorSessions, tokenCreationPolicy)
        {
            _collectorSessions = collectorSessions;
        }

        public void ThrowIfNotAvailable()
        {
            // The using block disposes the impersonation context once the availability check ends,
            // including when the check throws.
            using (CreateImpersonationContext())
            {
                _collectorSessions.ThrowIfNotAvailable();
            }
        }

        /// <summary>
        /// Each container sessions object gets its own
        /// ContainerSessionsExtendedImpersonationDecorator with the inherited tokenCreationPolicy,
        /// so calls made on it later are impersonated too.
        /// </summary>
        protected override IContainerSessionsExtended Decorate(IContainerSessionsExtended containerSession)
        {
            return new ContainerSessionsExtendedImpersonationDecorator(containerSession, tokenCreationPolicy);
        }
    }
}
