/*
 * Builds a NetworkCredential from a node's Username, Password and DomainDNSName string attributes,
 * using the DNS name as the credential's domain.
 */
using System.Net;
using Ellavan.AuditCore;


namespace Ellavan.ADA.PreflightAudit
{
    internal static class CredentialManager
    {
        #region interface

        internal static NetworkCredential GetCredential(IACNode node)
        {
            var domain = node.GetAttributeString("DomainDNSName");
            var username = node.GetAttributeString("Username");
            var password = node.GetAttributeString("Password");

            return new NetworkCredential(username, password, domain);
        }
        #endregion
    }
}
