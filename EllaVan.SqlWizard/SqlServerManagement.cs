// Part of EllaVan.SqlWizard, missing from the tree and written from its callers (156 SqlServerConnector,
// SqlServerAllowRemoteConnectionsController): connects to a SQL Server, checks that it is reached over
// the network (TCP), and waits until it accepts remote connections.
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace EllaVan.SqlWizard.SharedData.Database.SqlServerManagement
{
    /// <summary>A SQL Server the wizard is connected to.</summary>
    public interface ISqlServerManagement
    {
        string ServerName { get; }

        /// <summary>The connection runs over TCP (the server accepts network connections).</summary>
        bool IsTcpEnabled();
    }

    public class SqlServerManagementController
    {
        /// <summary>Asks whether the server now accepts remote connections.</summary>
        public delegate bool CheckRemoteConnections(string serverName);

        private ISqlServerManagement checkedServer;

        /// <summary>The server, connected with the login (Windows authentication when none is given); null when it cannot be reached.</summary>
        protected ISqlServerManagement GetSqlServerManagement(string serverName, string loginName, string password)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder { DataSource = serverName, ConnectTimeout = 15 };
            if (string.IsNullOrEmpty(loginName))
                builder.IntegratedSecurity = true;
            else
            {
                builder.UserID = loginName;
                builder.Password = password;
            }
            try
            {
                using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
                    connection.Open();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
                return null;
            }
            return new SqlServer(serverName, builder.ConnectionString);
        }

        /// <summary>Warns when the server is not reached over TCP, so remote clients cannot connect.</summary>
        protected void CheckServerProtocolEnabled(IWin32Window owner, string caption, ISqlServerManagement serverManagement)
        {
            checkedServer = serverManagement;
            if (!serverManagement.IsTcpEnabled())
                MessageBox.Show(owner, string.Format(EllaVan.SqlServerManagement.SqlServerManagementResources.TcpDisabledText, serverManagement.ServerName), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>Asks check about the last checked server until it answers yes (at most 10 times, a second apart); throws when it never does.</summary>
        public void WaitForRemoteConnectionsAllowed(CheckRemoteConnections check)
        {
            string serverName = checkedServer == null ? null : checkedServer.ServerName;
            for (int attempt = 0; attempt < 10; attempt++)
            {
                if (check(serverName))
                    return;
                System.Threading.Thread.Sleep(1000);
            }
            throw new InvalidOperationException(string.Format(EllaVan.SqlServerManagement.SqlServerManagementResources.RemoteConnectionsNotAllowedText, serverName));
        }

        private sealed class SqlServer : ISqlServerManagement
        {
            private readonly string connectionString;

            public SqlServer(string serverName, string connectionString)
            {
                ServerName = serverName;
                this.connectionString = connectionString;
            }

            public string ServerName { get; private set; }

            public bool IsTcpEnabled()
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand("SELECT net_transport FROM sys.dm_exec_connections WHERE session_id = @@SPID", connection))
                {
                    connection.Open();
                    return string.Equals(Convert.ToString(command.ExecuteScalar()), "TCP", StringComparison.OrdinalIgnoreCase);
                }
            }
        }
    }
}

namespace EllaVan.SqlServerManagement
{
    /// <summary>The texts of the SQL Server connection check.</summary>
    public static class SqlServerManagementResources
    {
        public const string ConnectToSQLServerText = "Connecting to SQL Server {0}...";
        public const string ConnectToSQLServerError = "Cannot connect to SQL Server {0}.";
        public const string CannotCheckSQLServerRemoteConnections = "Cannot check whether SQL Server {0} allows remote connections: {1}";
        public const string TcpDisabledText = "SQL Server {0} is not reached over TCP/IP; remote connections may be disabled.";
        public const string RemoteConnectionsNotAllowedText = "SQL Server {0} does not allow remote connections.";
    }
}
