using System;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Security;

namespace Ellavan.Common.ActiveDirectory.AdConnectionFactory
{
    /// <summary>
    /// Create connection for AD operations.
    /// </summary>
    public sealed class DirectoryServiceProtocolConnectionFactory : IDirectoryServiceProtocolConnectionFactory
    {
        /// <summary>
        /// If true then will try to impersonate.
        /// </summary>
        private readonly bool _userImpersonation;

        /// <summary>
        /// Credentials for the connection.
        /// </summary>
        private readonly NetworkCredential _networkCredentials;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryServiceProtocolConnectionFactory"/> class
        /// without any credentials and without impersonation.
        /// </summary>
        internal DirectoryServiceProtocolConnectionFactory()
        {
            // With no credentials and the impersonation flag left false, GetLdapConnection passes
            // null credentials.
            _networkCredentials = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryServiceProtocolConnectionFactory"/> class.
        /// </summary>
        /// <param name="username">The username to use in connecting.</param>
        /// <param name="password">The password to use in connecting with <paramref name="username"/>.</param>
        /// <param name="userImpersonation">If true will impersonate as the user.</param>
        /// <param name="signAndSealing">If true then will try to sign and seal on queries and updates</param>
        internal DirectoryServiceProtocolConnectionFactory(string username, SecureString password, bool userImpersonation, bool signAndSealing)
        {

            // The field holds the inverse of the argument. Passing userImpersonation false makes
            // the field true, so connections are made with empty credentials. Passing true makes
            // the field false and uses the given user.
            _userImpersonation = !userImpersonation;
            if (!_userImpersonation)
            {
                // Credentials are parsed only when the field is false. A malformed username throws
                // here from the constructor.
                _networkCredentials = CreateNetworkCredential(username, password);
            }
            // Signing is set through a static call on DirectoryConnectionFactory, not on this
            // instance, so the most recently built factory decides signing.
            DirectoryConnectionFactory.SetUseSigning(signAndSealing);
        }

        /// <summary>
        /// Create LDAP connection factory.
        /// </summary>
        /// <returns>LDAP connection factory instance.</returns>
        private ILdapConnectionFactory CreateAdWrapper()
        {
            // A new LDAP access wrapper is obtained on every connection request and is not cached.
            return DirectoryConnectionFactory.AsLdapAccess();
        }
        
        /// <summary>
        /// Get authenticated <see cref="LdapConnection"/> to the specified <paramref name="server"/>.
        /// </summary>
        /// <param name="server"> Server to use for connection. </param>
        /// <returns> Authenticated <see cref="LdapConnection"/>. </returns>
        public LdapConnection GetLdapConnection(string server)
        {
            return GetLdapConnection(new LdapDirectoryIdentifier(server));
        }

        /// <summary>
        /// Get authenticated <see cref="LdapConnection"/> to the specified <paramref name="identifier"/>.
        /// </summary>
        /// <param name="identifier"> Identifier to use for connection. </param>
        /// <returns> Authenticated <see cref="LdapConnection"/>. </returns>
        public LdapConnection GetLdapConnection(LdapDirectoryIdentifier identifier)
        {
            // Negotiate is the default authentication type for identifier-only calls.
            return GetLdapConnection(identifier, AuthType.Negotiate);
        }

        /// <summary>
        /// Get authenticated <see cref="LdapConnection"/> to the specified <paramref name="identifier"/>.
        /// </summary>
        /// <param name="identifier"> Identifier to use for connection. </param>
        /// <param name="authType"> Authentication type for the <see cref="LdapConnection"/>. </param>
        /// <returns> Authenticated <see cref="LdapConnection"/>. </returns>
        public LdapConnection GetLdapConnection(LdapDirectoryIdentifier identifier, AuthType authType)
        {
            // When the field is true, an empty username and password are passed instead of null.
            var credentials = _userImpersonation ? new NetworkCredential(string.Empty, string.Empty) : _networkCredentials;
            return CreateAdWrapper().CreateLdapConnection(identifier, credentials, authType);
        }

        /// <summary>
        /// Get authenticated <see cref="LdapConnection"/> to the specified <paramref name="identifier"/>.
        /// </summary>
        /// <param name="identifier"> Identifier to use for connection. </param>
        /// <param name="authType"> Authentication type for the <see cref="LdapConnection"/>. </param>
        /// <param name="userName"> Username to use for connection. </param>
        /// <param name="userPassword"> Password to use for connection. </param>
        /// <returns> Authenticated <see cref="LdapConnection"/>. </returns>
        public LdapConnection GetLdapConnection(LdapDirectoryIdentifier identifier, AuthType authType, string userName, SecureString userPassword)
        {
            // Uses the caller's credentials and ignores the ones stored at construction. The same
            // username format rule applies and throws on a bad name.
            var credentials = CreateNetworkCredential(userName, userPassword);
            return CreateAdWrapper().CreateLdapConnection(identifier, credentials, authType);
        }

        private static NetworkCredential CreateNetworkCredential(string username, SecureString password)
        {

            var userDomain = new UserNameParser(username);
            // A username the parser marks as an Incorrect NetBIOS style is rejected before any
            // connection attempt.
            if (userDomain.NetbiosStyle == UserNameParser.NetbiosStyles.Incorrect)
            {
                throw new ArgumentException("Corrupted credentials. Check AuditAgentSvc Credential Requirements in product online help.");
            }

            // The parsed user and domain go into separate credential fields, so a domain-qualified
            // name is split apart rather than passed whole.
            return new NetworkCredential(userDomain.User, password, userDomain.Domain);
        }
    }
}
