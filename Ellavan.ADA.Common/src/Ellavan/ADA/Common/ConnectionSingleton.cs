/*
 * Keeps at most one LDAP connection per domain name, keyed by the lower-cased name so differently
 * cased names share an entry. Opening and closing single domains happens under a lock on the map,
 * while CloseExistingConnections shuts the open ones down and empties the map.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common
{
    public class ConnectionSingleton
    {
        private Dictionary<string, LDAPConnectionMaster> _connections = new Dictionary<string, LDAPConnectionMaster>();

        public ConnectionSingleton()
        {

        }

        public void OpenConnection(string domainName)
        {
            domainName = domainName.ToLower();

            lock (_connections)
            {
                if (!_connections.ContainsKey(domainName))
                {
                    LDAPConnectionMaster ldapConnection = new LDAPConnectionMaster(domainName);
                    // The connection is opened before it is stored, so if opening throws, no entry
                    // is added and a later call tries again.
                    ldapConnection.OpenConnection();

                    _connections.Add(domainName, ldapConnection);
                }
                else
                {
                    // An existing entry that is not in the Opened state is reopened rather than
                    // replaced.
                    if (_connections.ContainsKey(domainName) && _connections[domainName].ConnectionState != LdapConnectionState.Opened)
                    {
                        _connections[domainName].OpenConnection();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when an entry existed; that entry is closed and removed from the map.
        /// </summary>
        public bool CloseConnection(string domainName)
        {
            bool bResult = false;
            domainName = domainName.ToLower();

            lock (_connections)
            {
                if (_connections.ContainsKey(domainName))
                {
                    bResult = true;
                    _connections[domainName].CloseConnection();
                    _connections.Remove(domainName);
                }
            }

            return bResult;
        }


        public void CloseExistingConnections()
        {
            foreach (LDAPConnectionMaster connection in _connections.Values)
            {
                // Only opened connections are closed, but every entry, in any state, is dropped by
                // the Clear that follows.
                if (connection.ConnectionState != LdapConnectionState.Opened)
                {
                    continue;
                }

                connection.CloseConnection();
            }

            _connections.Clear();
        }
    }
}
