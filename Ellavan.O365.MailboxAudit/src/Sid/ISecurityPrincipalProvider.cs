/*
 * Contract for resolving an identity string to a security principal.
 */
namespace Ellavan.O365.MailboxAudit.Sid
{
    using Ellavan.ADA.ExchangeServer;

    public interface ISecurityPrincipalProvider
    {
        bool TryGetPrincipal(string identity, out PSSecurityPrincipal principal);
    }
}
