/*
 * Adapts the generic catalog impersonation decorator to a session container. The base class
 * receives the container and the token creation policy, and this class supplies how each
 * historical session is wrapped.
 */
namespace Ellavan.Common.Sit.Sessions.ContainerSessions.Decorator
{
    /// <summary>
    /// Represents impersonation decorator for <see cref="IContainerSessions"/>.
    /// </summary>
    internal class ContainerSessionsImpersonationDecorator : Catalog.Decorator.CatalogImpersonationDecorator<SessionKey, Session.Historical.IHistoricalSession>, IContainerSessions
    {
        public ContainerSessionsImpersonationDecorator(IContainerSessions value, CreationPolicy.ICreationPolicy<Impersonation.ImpersonationToken> tokenCreationPolicy) : base(value, tokenCreationPolicy)
        {
        }

        /// <summary>
        /// Each session gets a new SessionImpersonationDecorator that shares this decorator's token
        /// creation policy.
        /// </summary>
        protected override Session.Historical.IHistoricalSession Decorate(Session.Historical.IHistoricalSession value) => new Sessions.Decorator.SessionImpersonationDecorator(value, tokenCreationPolicy);
    }
}
