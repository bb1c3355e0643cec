/*
 * Adds impersonation to the zero and database session members of an extended container, on top of
 * the historical-session decoration inherited from the base decorator. A second, typed reference
 * to the wrapped container is kept so these extended members can be reached.
 */
namespace Ellavan.Common.Sit.Sessions.ContainerSessions.Extended.Decorator
{
    /// <summary>
    /// Represents impersonation decorator for <see cref="IContainerSessionsExtended"/>.
    /// </summary>
    internal class ContainerSessionsExtendedImpersonationDecorator : ContainerSessions.Decorator.ContainerSessionsImpersonationDecorator, IContainerSessionsExtended
    {
        private readonly IContainerSessionsExtended containerSessions;

        public ContainerSessionsExtendedImpersonationDecorator(IContainerSessionsExtended value, CreationPolicy.ICreationPolicy<Impersonation.ImpersonationToken> tokenCreationPolicy) : base(value, tokenCreationPolicy)
        {
            this.containerSessions = value;
        }

        /// <summary>
        /// The inner property is read directly, and its result is wrapped in a
        /// ZeroSessionImpersonationDecorator with the same token creation policy.
        /// </summary>
        public Session.Zero.IZeroSession DatabaseSession => new Session.Zero.Decorator.ZeroSessionImpersonationDecorator(containerSessions.DatabaseSession, tokenCreationPolicy);
        public Session.Zero.IZeroSession ZeroSession => new Session.Zero.Decorator.ZeroSessionImpersonationDecorator(containerSessions.ZeroSession, tokenCreationPolicy);
        /// <summary>
        /// The impersonation context is disposed when the delete returns or throws.
        /// </summary>
        public void DeleteZeroSession() { using (CreateImpersonationContext()) containerSessions.DeleteZeroSession(); }
        public void DeleteDatabaseSession() { using (CreateImpersonationContext()) containerSessions.DeleteDatabaseSession(); }
    }
}
