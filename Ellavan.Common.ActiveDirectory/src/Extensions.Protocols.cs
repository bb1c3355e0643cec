/*
 * Sends an LDAP request with ActiveDirectorySettings.RequestTimeout, so callers need not pass a
 * timeout on each call.
 */
using System.DirectoryServices.Protocols;
using Ellavan.Common.ActiveDirectory;

internal static partial class LdapRequestHelper
{
    internal static DirectoryResponse SendRequest(this LdapConnection connection, DirectoryRequest request)
    {
        return connection.SendRequest(request, ActiveDirectorySettings.RequestTimeout);
    }
}
