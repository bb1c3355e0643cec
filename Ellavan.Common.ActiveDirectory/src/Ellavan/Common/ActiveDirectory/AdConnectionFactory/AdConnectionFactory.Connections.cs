/*
 * Builds LDAP entries, searchers, directory contexts, WMI scopes and WMI searchers by passing each
 * request to a provider fetched through the factory's getters, adding credentials where the method
 * calls for them. The LDAP and context methods follow one pattern: explicit caller credentials
 * win, and otherwise the stored _useCallerAccount flag decides between passing no credentials and
 * passing the stored username with the SecureString password turned into plain text. The WMI scope
 * methods ignore that flag and let AccountHelper judge the stored credentials instead. Overloads
 * that already receive a searchRoot, scope, query or options forward them unchanged.
 */
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Management;
using System.Security;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Security;

namespace Ellavan.Common.ActiveDirectory.AdConnectionFactory
{
    public sealed partial class AdConnectionFactory
    {
        #region LDAP connections

        /// <summary>
        /// When _useCallerAccount is set, the entry is built from the path alone; otherwise the
        /// stored username is passed together with the password, which is converted to plain text
        /// on every call.
        /// </summary>
        public System.DirectoryServices.DirectoryEntry GetDirectoryEntry(string path)
        {
            if (_useCallerAccount)
                return GetLdapDirectoryEntryProvider().CreateDirectoryEntry(path);
            else
                return GetLdapDirectoryEntryProvider().CreateDirectoryEntry(path, _username, GetTextPassword(_password));
        }

        /// <summary>
        /// Uses the supplied credentials exactly as given and ignores both the stored account and
        /// the flag.
        /// </summary>
        public System.DirectoryServices.DirectoryEntry GetDirectoryEntry(string path, string userName, string password)
        {
            return GetLdapDirectoryEntryProvider().CreateDirectoryEntry(path, userName, password);
        }

        /// <summary>
        /// If authenticationInfo reports that no authentication is needed, the path-only overload's
        /// stored-account rules apply; otherwise its username and its password, converted from
        /// SecureString, are used, and a null authenticationInfo throws on the first property read.
        /// </summary>
        public System.DirectoryServices.DirectoryEntry GetDirectoryEntry(string path, AuthenticationInfo authenticationInfo)
        {
            if (!authenticationInfo.NeedToAuthenticate)
                return GetDirectoryEntry(path);

            return GetDirectoryEntry(path, authenticationInfo.Username, SecureStringServices.SecureStringToString(authenticationInfo.Password));
        }

        /// <summary>
        /// The searcher overloads add no credentials of their own; any binding comes from the
        /// searchRoot entry, so build that with GetDirectoryEntry first.
        /// </summary>
        public System.DirectoryServices.DirectorySearcher GetDirectorySearcher(System.DirectoryServices.DirectoryEntry searchRoot)
        {
            return GetLdapDirectoryEntryProvider().CreateDirectorySearcher(searchRoot);
        }

        public System.DirectoryServices.DirectorySearcher GetDirectorySearcher(System.DirectoryServices.DirectoryEntry searchRoot, string filter)
        {
            return GetLdapDirectoryEntryProvider().CreateDirectorySearcher(searchRoot, filter);
        }

        public System.DirectoryServices.DirectorySearcher GetDirectorySearcher(System.DirectoryServices.DirectoryEntry searchRoot, string filter, string[] propertiesToLoad)
        {
            return GetLdapDirectoryEntryProvider().CreateDirectorySearcher(searchRoot, filter, propertiesToLoad);
        }

        public System.DirectoryServices.DirectorySearcher GetDirectorySearcher(System.DirectoryServices.DirectoryEntry searchRoot, string filter, string[] propertiesToLoad, System.DirectoryServices.SearchScope scope)
        {
            return GetLdapDirectoryEntryProvider().CreateDirectorySearcher(searchRoot, filter, propertiesToLoad, scope);
        }

        /// <summary>
        /// Goes through the AuthenticationInfo overload with AuthenticationInfo.Default, so the
        /// three-way choice there decides which credentials apply.
        /// </summary>
        public System.DirectoryServices.ActiveDirectory.DirectoryContext GetDirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType directoryContextType, string name)
        {
            return GetDirectoryContext(directoryContextType, name, AuthenticationInfo.Default);
        }

        /// <summary>
        /// Wraps the name and SecureString in a new AuthenticationInfo, and its NeedToAuthenticate
        /// then decides whether they are used at all.
        /// </summary>
        public System.DirectoryServices.ActiveDirectory.DirectoryContext GetDirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType directoryContextType, string name, string userName, SecureString userPassword)
        {
            return GetDirectoryContext(directoryContextType, name, new AuthenticationInfo(userName, userPassword));
        }

        /// <summary>
        /// There are three outcomes: the caller's credentials when authInfo needs authentication,
        /// or else, depending on _useCallerAccount, a context from type and name only or one
        /// carrying the stored username and plain-text password.
        /// </summary>
        public System.DirectoryServices.ActiveDirectory.DirectoryContext GetDirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType directoryContextType, string name, AuthenticationInfo authInfo)
        {
            if (authInfo.NeedToAuthenticate)
            {
                return
                    GetDirectoryContextProvider().CreateDirectoryContext(directoryContextType, name, authInfo.Username,
                        GetTextPassword(authInfo.Password));
            }
            else
            {
                return _useCallerAccount
                           ? GetDirectoryContextProvider().CreateDirectoryContext(directoryContextType, name)
                           : GetDirectoryContextProvider().CreateDirectoryContext(directoryContextType, name, _username,
                                                                                  GetTextPassword(_password));
            }
        }

        #endregion

        #region WMI connections

        /// <summary>
        /// AccountHelper.IsServiceAccountCred on the stored username and password selects a scope
        /// with no options; otherwise a fresh ConnectionOptions carries the stored username and the
        /// plain-text password.
        /// </summary>
        public System.Management.ManagementScope GetManagementScope(System.Management.ManagementPath managementPath)
        {
            if (AccountHelper.IsServiceAccountCred(_username, _password))
                return GetManagementProvider().CreateManagementScope(managementPath);
            else
            {
                ConnectionOptions options = new ConnectionOptions();
                options.Username = _username;
                options.Password = GetTextPassword(_password);
                return GetManagementProvider().CreateManagementScope(managementPath, options);
            }
        }

        /// <summary>
        /// Caller-supplied options are passed through untouched, so the stored account is never
        /// applied here.
        /// </summary>
        public System.Management.ManagementScope GetManagementScope(System.Management.ManagementPath managementPath, System.Management.ConnectionOptions connectionOptions)
        {
            return GetManagementProvider().CreateManagementScope(managementPath, connectionOptions);
        }

        /// <summary>
        /// Follows the same service-account rule as the ManagementPath overload, with the path
        /// given as a string.
        /// </summary>
        public System.Management.ManagementScope GetManagementScope(string path)
        {
            if (AccountHelper.IsServiceAccountCred(_username, _password))
                return GetManagementProvider().CreateManagementScope(path);
            else
            {
                ConnectionOptions options = new ConnectionOptions();
                options.Username = _username;
                options.Password = GetTextPassword(_password);
                return GetManagementProvider().CreateManagementScope(path, options);
            }
        }

        public System.Management.ManagementScope GetManagementScope(string path, ConnectionOptions connectionOptions)
        {
            return GetManagementProvider().CreateManagementScope(path, connectionOptions);
        }

        /// <summary>
        /// The searcher overloads forward their arguments as they are and take credentials only
        /// from a scope the caller passes in; the scopeless ones carry none from this factory.
        /// </summary>
        public System.Management.ManagementObjectSearcher GetManagementObjectSearcher()
        {
            return GetManagementProvider().CreateManagementObjectSearcher();
        }

        public System.Management.ManagementObjectSearcher GetManagementObjectSearcher(System.Management.ManagementScope scope, System.Management.ObjectQuery query)
        {
            return GetManagementProvider().CreateManagementObjectSearcher(scope, query);
        }

        public System.Management.ManagementObjectSearcher GetManagementObjectSearcher(System.Management.ManagementScope scope, System.Management.ObjectQuery query, EnumerationOptions options)
        {
            return GetManagementProvider().CreateManagementObjectSearcher(scope, query, options);
        }

        public System.Management.ManagementObjectSearcher GetManagementObjectSearcher(System.Management.ObjectQuery query)
        {
            return GetManagementProvider().CreateManagementObjectSearcher(query);
        }

        public System.Management.ManagementObjectSearcher GetManagementObjectSearcher(string queryString)
        {
            return GetManagementProvider().CreateManagementObjectSearcher(queryString);
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Every credentialed path calls this on each connection, so the fields hold only the
        /// SecureString and never a plain-text copy.
        /// </summary>
        private string GetTextPassword(System.Security.SecureString password)
        {
            return SecureStringServices.SecureStringToString(password);
        }

        #endregion
    }
}
