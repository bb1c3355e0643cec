/*
 * Declares how System.DirectoryServices.Protocols LdapConnection objects are created for a server
 * name or an LdapDirectoryIdentifier, optionally with an AuthType.
 */
using System.DirectoryServices.Protocols;
using System.Security;

namespace Ellavan.Common.ActiveDirectory.AdConnectionFactory
{
    public interface IDirectoryServiceProtocolConnectionFactory
    {
        LdapConnection GetLdapConnection(string server);

        LdapConnection GetLdapConnection(LdapDirectoryIdentifier identifier);

        LdapConnection GetLdapConnection(LdapDirectoryIdentifier identifier, AuthType authType);

        /// <summary>
        /// Explicit credentials come as a user name and a SecureString password, next to the
        /// authentication method.
        /// </summary>
        LdapConnection GetLdapConnection(LdapDirectoryIdentifier identifier, AuthType authType, string userName, SecureString userPassword);
    }
}
