using System.DirectoryServices.Protocols;

namespace Ellavan.ADA.Common
{
    /// <summary>Named apart from System.Data.ConnectionState, which other files of this namespace use.</summary>
    public enum LdapConnectionState
    {
        Closed,
        Opened
    }

    /// <summary>
    /// Written from its caller (ConnectionSingleton): one LDAP connection to a domain, bound with the
    /// process's credentials when opened and dropped when closed.
    /// </summary>
    public class LDAPConnectionMaster
    {
        private readonly string _domainName;
        private LdapConnection _connection;

        public LDAPConnectionMaster(string domainName)
        {
            _domainName = domainName;
            ConnectionState = LdapConnectionState.Closed;
        }

        public LdapConnectionState ConnectionState { get; private set; }

        /// <summary>Throws when the domain cannot be reached or the bind fails; the state stays Closed then.</summary>
        public void OpenConnection()
        {
            CloseConnection();
            var connection = new LdapConnection(_domainName);
            connection.Bind();
            _connection = connection;
            ConnectionState = LdapConnectionState.Opened;
        }

        public void CloseConnection()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
            ConnectionState = LdapConnectionState.Closed;
        }
    }
}
