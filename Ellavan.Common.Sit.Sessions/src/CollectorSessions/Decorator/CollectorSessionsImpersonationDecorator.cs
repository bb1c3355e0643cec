/*
 * Wraps an ICollectorSessions so its work runs under an impersonation context created from a token
 * creation policy. The inner object and policy go to CatalogImpersonationDecorator, and Decorate
 * wraps each container session in a ContainerSessionsImpersonationDecorator sharing the same
 * policy.
 */
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Sessions.Catalog.Decorator;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Decorator;

namespace Ellavan.Common.Sit.Sessions.CollectorSessions.Decorator
{
    internal class CollectorSessionsImpersonationDecorator : CatalogImpersonationDecorator<ContainerKey, IContainerSessions>, ICollectorSessions
    {
        private readonly ICollectorSessions collectorSessions;


        public CollectorSessionsImpersonationDecorator(
            ICollectorSessions collectorSessions,
            ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
            : base(collectorSessions, tokenCreationPolicy)
        {
            // The inner object is also kept here because ThrowIfNotAvailable needs the
            // ICollectorSessions type.
            this.collectorSessions = collectorSessions;
        }


        public void ThrowIfNotAvailable()
        {
            // Disposing the context when the check returns or throws limits the impersonation to
            // this one call.
            using (CreateImpersonationContext())
                this.collectorSessions.ThrowIfNotAvailable();
        }


        protected override IContainerSessions Decorate(IContainerSessions containerSessions)
            => new ContainerSessionsImpersonationDecorator(containerSessions, this.tokenCreationPolicy);
    }
}
