using System;
using System.Security;

namespace Ellavan.Common.ActiveDirectory.AdConnectionFactory
{
    /// <summary>
    /// Factory creator. 
    /// </summary>
    public class AdConnectionFactoryCreator
    {
        /// <summary>
        /// Create a single instance for whole application. That is why constructor is private.
        /// </summary>
        private AdConnectionFactoryCreator()
        {
            // One AdConnectionFactory built with no credentials, no impersonation and no signing
            // is shared by three of the four slots, so until an Initialize method replaces a slot,
            // those slots hand out the same object.
            var defaultConnectionFactory = CreateDefaultConnectionFactory();
            ActiveDirectoryConnectionFactory = defaultConnectionFactory;
            DirectoryServiceConnectionFactory = defaultConnectionFactory;
            // The protocol slot gets its own parameterless factory, which holds no credentials, so
            // a caller that never initializes it gets connections with null credentials.
            DirectoryServiceProtocolConnectionFactory = CreateDefaultDirectoryServiceProtocolConnectionFactory();
            ManagementConnectionFactory = defaultConnectionFactory;
        }

        /// <summary>
        /// Built eagerly by the static initializer, so the defaults are in place before any
        /// Initialize method can run, and the instance is never null.
        /// </summary>
        private static readonly AdConnectionFactoryCreator _instance = new AdConnectionFactoryCreator();

        /// <summary>
        /// Get an instance of the factory creator singleton.
        /// </summary>
        public static AdConnectionFactoryCreator Instance => _instance;

        /// <summary>
        /// Create default connection factory.
        /// </summary>
        /// <returns>
        /// AD connection factory.
        /// </returns>
        private static AdConnectionFactory CreateDefaultConnectionFactory()
        {
            // Null username and password with both flags false form the default factory that the
            // Dummy initializer also reuses.
            return new AdConnectionFactory(null, null, false, false);
        }

        /// <summary>
        /// Create default directory service protocol connection factory
        /// </summary>
        private static IDirectoryServiceProtocolConnectionFactory CreateDefaultDirectoryServiceProtocolConnectionFactory()
        {
            return new DirectoryServiceProtocolConnectionFactory();
        }

        /// <summary>
        /// Initialize Active Directory connection factory by providing the relevant data needed to connect to Active Directory.
        /// </summary>
        /// <param name="username">The username to use in connecting to Active Directory.</param>
        /// <param name="password">The password to use in connecting with <paramref name="username"/> to Active Directory.</param>
        /// <param name="userImpersonation">If true then will try to impersonate as the user</param>
        /// <param name="signAndSealing">If true then will try to sign and seal on queries and updates</param>
        /// <returns>Initialized instance of AD Connection Factory.</returns>
        public static IActiveDirectoryConnectionFactory InitializeActiveDirectoryConnectionFactory(string username, SecureString password, bool userImpersonation, bool signAndSealing)
        {
            // The identity wrapper stores the created factory unchanged.
            return InitializeActiveDirectoryConnectionFactory(username, password, userImpersonation, signAndSealing, f => f);
        }
        /// <summary>
        /// Initialize Active Directory connection factory by providing the relevant data needed to connect to Active Directory.
        /// </summary>
        /// <param name="username">The username to use in connecting to Active Directory.</param>
        /// <param name="password">The password to use in connecting with <paramref name="username"/> to Active Directory.</param>
        /// <param name="userImpersonation">If true then will try to impersonate as the user</param>
        /// <param name="signAndSealing">If true then will try to sign and seal on queries and updates</param>
        /// <param name="wrapper">Wraps the created connection factory before it is stored.</param>
        /// <returns>Initialized instance of AD Connection Factory.</returns>
        public static IActiveDirectoryConnectionFactory InitializeActiveDirectoryConnectionFactory(string username, SecureString password, bool userImpersonation, bool signAndSealing, Func<IActiveDirectoryConnectionFactory, IActiveDirectoryConnectionFactory> wrapper)
        {
            // Each call replaces the stored factory. Callers that already read the old one keep
            // it, and the setters take no lock, so concurrent initializers end with whichever
            // write lands last.
            var connectionFactory = new AdConnectionFactory(username, password, userImpersonation, signAndSealing);
            // The wrapped result, not the raw factory, is stored and returned, so later readers of
            // the property see the wrapper.
            Instance.ActiveDirectoryConnectionFactory = wrapper(connectionFactory);
            return Instance.ActiveDirectoryConnectionFactory;
        }

        /// <summary>
        /// Initialize directory service connection factory by providing the relevant data needed to connect to directory service.
        /// </summary>
        /// <param name="username">The username to use in connecting to directory service.</param>
        /// <param name="password">The password to use in connecting with <paramref name="username"/> to directory service.</param>
        /// <param name="userImpersonation">If true then will try to impersonate as the user</param>
        /// <param name="signAndSealing">If true then will try to sign and seal on queries and updates</param>
        /// <returns>Initialized instance of directory service Connection Factory.</returns>
        public static IDirectoryServiceConnectionFactory InitializeDirectoryServiceConnectionFactory(string username, SecureString password, bool userImpersonation, bool signAndSealing)
        {
            // Only the directory service slot is replaced. The Active Directory and Management
            // slots keep whatever they held before.
            Instance.DirectoryServiceConnectionFactory = new AdConnectionFactory(username, password, userImpersonation, signAndSealing);
            return Instance.DirectoryServiceConnectionFactory;
        }

        /// <summary>
        /// Initialize directory service protocol connection factory by providing the relevant data needed to connect to directory service.
        /// </summary>
        /// <param name="username">The username to use in connecting to directory service.</param>
        /// <param name="password">The password to use in connecting with <paramref name="username"/> to directory service.</param>
        /// <param name="userImpersonation">If true then will try to impersonate as the user</param>
        /// <param name="signAndSealing">If true then will try to sign and seal on queries and updates</param>
        /// <returns>Initialized instance of directory service Connection Factory.</returns>
        public static IDirectoryServiceConnectionFactory InitializeDirectoryServiceProtocolConnectionFactory(
            string username, SecureString password, bool userImpersonation, bool signAndSealing)
        {
            // Only the protocol slot changes here.
            Instance.DirectoryServiceProtocolConnectionFactory = new DirectoryServiceProtocolConnectionFactory(username, password, userImpersonation, signAndSealing);
            // The value returned is the directory service slot, not the protocol factory that was
            // just stored. The return type is the directory service interface.
            return Instance.DirectoryServiceConnectionFactory;
        }

        /// <summary>
        /// Initializes a new dummy directory service connection factory.
        /// </summary>
        public static IDirectoryServiceConnectionFactory InitializeDummyDirectoryServiceConnectionFactory()
        {
            // Puts a fresh credential-less default in the directory service slot, separate from
            // the instance the constructor shared with the other slots.
            Instance.DirectoryServiceConnectionFactory = CreateDefaultConnectionFactory();
            return Instance.DirectoryServiceConnectionFactory;
        }
        

        /// <summary>
        /// Initialize Management connection factory.
        /// </summary>
        /// <param name="username">The username to use in connecting to management.</param>
        /// <param name="password">The password to use in connecting with <paramref name="username"/> to management.</param>
        /// <param name="userImpersonation">If true then will try to impersonate as the user</param>
        /// <param name="signAndSealing">If true then will try to sign and seal on queries and updates</param>
        /// <returns>Initialized instance of Management Connection Factory.</returns>
        public static IManagementConnectionFactory InitializeManagementConnectionFactory(string username, SecureString password, bool userImpersonation, bool signAndSealing)
        {
            // Only the Management slot is replaced.
            Instance.ManagementConnectionFactory = new AdConnectionFactory(username, password, userImpersonation, signAndSealing);
            return Instance.ManagementConnectionFactory;
        }

        /// <summary>
        /// Overload for a plain-text password. It is turned into a SecureString before it reaches
        /// the factory.
        /// </summary>
        public static IDirectoryServiceConnectionFactory InitializeDirectoryServiceConnectionFactory(string userName, string password, bool userImpersonation, bool signAndSealing)
        {
            Instance.DirectoryServiceConnectionFactory = new AdConnectionFactory(userName, PasswordConverter.ToSecureString(password), userImpersonation, signAndSealing);
            return Instance.DirectoryServiceConnectionFactory;
        }


        /// <summary>
        /// Get Active Directory connection factory.
        /// </summary>
        public IActiveDirectoryConnectionFactory ActiveDirectoryConnectionFactory { get; private set; }

        /// <summary>
        /// Get directory service connection factory.
        /// </summary>
        public IDirectoryServiceConnectionFactory DirectoryServiceConnectionFactory { get; private set; }

        /// <summary>
        /// Set to a separate factory type from the other three slots, so it is never the shared
        /// default instance.
        /// </summary>
        public IDirectoryServiceProtocolConnectionFactory DirectoryServiceProtocolConnectionFactory { get; private set; }

        /// <summary>
        /// Get Management connection factory.
        /// </summary>
        public IManagementConnectionFactory ManagementConnectionFactory { get; private set; }
    }
}
