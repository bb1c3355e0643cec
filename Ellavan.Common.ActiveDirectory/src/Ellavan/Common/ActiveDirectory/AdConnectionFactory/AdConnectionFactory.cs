/*
 * Stores the account, password and flag that the connection methods read, and reaches a separate
 * provider for LDAP, directory-context and WMI work through DirectoryConnectionFactory. The
 * constructor sets those fields once and passes the signing choice on to
 * DirectoryConnectionFactory.
 */
using System.Security;

namespace Ellavan.Common.ActiveDirectory.AdConnectionFactory
{
    /// <summary>
    /// This is the implementation of the AD connection provider interfaces: <see cref="Ellavan.Common.ActiveDirectory.IDirectoryServiceConnectionFactory"/>, <see cref="Ellavan.Common.ActiveDirectory.IActiveDirectoryConnectionFactory"/> and <see cref="Ellavan.Common.ActiveDirectory.IManagementConnectionFactory"/>.
    /// </summary>
    public sealed partial class AdConnectionFactory: IDirectoryServiceConnectionFactory, IActiveDirectoryConnectionFactory, IManagementConnectionFactory
    {
        /// <summary>
        /// The LDAP and directory-context methods read this to decide whether to leave out the
        /// stored credentials, while the WMI scope methods do not consult it.
        /// </summary>
        private readonly bool _useCallerAccount;
        private readonly string _username;
        /// <summary>
        /// Kept as a SecureString and turned into plain text only while a connection is being
        /// built.
        /// </summary>
        private readonly SecureString _password;

        /// <summary>
        /// The signing choice goes to DirectoryConnectionFactory rather than staying in this
        /// instance.
        /// </summary>
        internal AdConnectionFactory(string username, SecureString password, bool useCallerAccount, bool useSigning)
        {
            this._username = username;
            this._password = password;
            this._useCallerAccount = !useCallerAccount;

            DirectoryConnectionFactory.SetUseSigning(useSigning);
        }

        /// <summary>
        /// Each of the three getters asks DirectoryConnectionFactory for a provider on every call
        /// and keeps no reference; go by the return type, since here IDirectoryContextFactory comes
        /// from AsManagementAccess.
        /// </summary>
        private IDirectoryContextFactory GetDirectoryContextProvider()
        {
            return DirectoryConnectionFactory.AsManagementAccess();
        }

        private IDirectoryFactory GetLdapDirectoryEntryProvider()
        {
            return DirectoryConnectionFactory.AsDirectoryAccess();
        }

        private IManagementFactory GetManagementProvider()
        {
            return DirectoryConnectionFactory.AsDirectoryContextAccess();
        }
    }
}
