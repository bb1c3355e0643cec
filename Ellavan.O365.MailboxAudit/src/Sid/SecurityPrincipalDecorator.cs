/*
 * Base for provider decorators that forwards each lookup to the wrapped provider. Subclasses
 * override TryGetPrincipal and call base to reach it.
 */
namespace Ellavan.O365.MailboxAudit.Sid
{
    using Ellavan.ADA.ExchangeServer;

    internal abstract class SecurityPrincipalDecorator : ISecurityPrincipalProvider
    {
        private readonly ISecurityPrincipalProvider principalProvider;

        protected SecurityPrincipalDecorator(ISecurityPrincipalProvider principalProvider)
        {
            this.principalProvider = principalProvider;
        }

        public virtual bool TryGetPrincipal(string identity, out PSSecurityPrincipal principal)
        {
            return this.principalProvider.TryGetPrincipal(identity, out principal);
        }
    }
}
