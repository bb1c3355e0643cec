// Stands in for ODP.NET's Oracle.DataAccess.Client.OracleConnection. There is no Oracle client (no Oracle Net
// protocol) here: Open resolves the data source and tries to reach its listener over TCP, and then fails
// the way ODP.NET does, with an OracleException that carries the ORA- number of the failure.
using System;
using System.Data;
using System.Data.Common;
using System.Net.Sockets;

namespace Oracle.DataAccess.Client
{
    public delegate void OracleInfoMessageEventHandler(object sender, OracleInfoMessageEventArgs eventArgs);

    public sealed class OracleInfoMessageEventArgs : EventArgs
    {
        internal OracleInfoMessageEventArgs(string message) { Message = message; }

        public string Message { get; }
    }

    public sealed class OracleConnection : DbConnection
    {
        private const int DefaultPort = 1521;
        private string connectionString;
        private ConnectionState state = ConnectionState.Closed;

        public OracleConnection() { }

        public OracleConnection(string connectionString) { this.connectionString = connectionString; }

        public event OracleInfoMessageEventHandler InfoMessage;

        public override string ConnectionString
        {
            get => connectionString;
            set => connectionString = value;
        }

        public override string Database => string.Empty;

        public override string DataSource => new OracleConnectionStringBuilder(connectionString).DataSource;

        /// <summary>Like ODP.NET, only an open connection knows the server's version.</summary>
        public override string ServerVersion
        {
            get
            {
                if (state != ConnectionState.Open) throw new InvalidOperationException("Connection must be open for this operation");
                throw new NotSupportedException();
            }
        }

        public override ConnectionState State => state;

        public override void Open()
        {
            if (state == ConnectionState.Open) throw new InvalidOperationException("Connection is already open");
            var builder = new OracleConnectionStringBuilder(connectionString);
            var dataSource = builder.DataSource;
            if (string.IsNullOrEmpty(dataSource))
                throw new OracleException(12560, "ORA-12560: TNS:protocol adapter error");

            // Easy Connect: [//]host[:port][/service_name]. Anything else is a TNS alias, which needs a
            // tnsnames.ora that no Oracle client here provides.
            var address = dataSource.StartsWith("//", StringComparison.Ordinal) ? dataSource.Substring(2) : dataSource;
            var slash = address.IndexOf('/');
            var hostPort = slash >= 0 ? address.Substring(0, slash) : address;
            if (slash < 0 && hostPort.IndexOf(':') < 0)
                throw new OracleException(12154, "ORA-12154: TNS:could not resolve the connect identifier specified");

            var colon = hostPort.LastIndexOf(':');
            var host = colon >= 0 ? hostPort.Substring(0, colon) : hostPort;
            int port = DefaultPort;
            if (colon >= 0 && !int.TryParse(hostPort.Substring(colon + 1), out port))
                throw new OracleException(12154, "ORA-12154: TNS:could not resolve the connect identifier specified");

            state = ConnectionState.Connecting;
            try
            {
                using (var client = new TcpClient())
                {
                    var connect = client.BeginConnect(host, port, null, null);
                    if (!connect.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(Math.Max(1, builder.ConnectionTimeout))))
                        throw new OracleException(12170, "ORA-12170: TNS:Connect timeout occurred");
                    client.EndConnect(connect);
                }
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.HostNotFound || e.SocketErrorCode == SocketError.NoData)
            {
                throw new OracleException(12545, "ORA-12545: Network Transport: Unable to resolve connect hostname");
            }
            catch (SocketException)
            {
                throw new OracleException(12541, "ORA-12541: TNS:no listener");
            }
            finally
            {
                state = ConnectionState.Closed;
            }

            // A listener answered, but this stand-in cannot speak Oracle Net to it.
            throw new OracleException(12560, "ORA-12560: TNS:protocol adapter error (no Oracle client on this machine)");
        }

        public override void Close() { state = ConnectionState.Closed; }

        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

        public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };

        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new InvalidOperationException("Connection must be open for this operation");
        }
    }
}
