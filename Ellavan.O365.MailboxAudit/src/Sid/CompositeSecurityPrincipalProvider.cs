/*
 * Resolves a principal by asking the main provider first and using the fallback provider only when
 * the main one returns false.
 */
namespace Ellavan.O365.MailboxAudit.Sid
{
    using Ellavan.ADA.ExchangeServer;

    internal class CompositeSecurityPrincipalProvider : ISecurityPrincipalProvider
    {
        private readonly ISecurityPrincipalProvider principalProvider;
        private readonly ISecurityPrincipalProvider mainProvider;

        public CompositeSecurityPrincipalProvider(ISecurityPrincipalProvider mainProvider, ISecurityPrincipalProvider principalProvider)
        {
            this.principalProvider = principalProvider;
            this.mainProvider = mainProvider;
        }

        public bool TryGetPrincipal(string identity, out PSSecurityPrincipal principal)
        {
            if (this.mainProvider.TryGetPrincipal(identity,out principal))
            {
                return true;
            }

            // The fallback's out value replaces whatever the main provider wrote, and the
            // fallback's result is returned unchanged.
            return this.principalProvider.TryGetPrincipal(identity, out principal);
        }
    }
}
