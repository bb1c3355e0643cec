using System;
using Ellavan.Common.Powershell.Properties;

namespace Ellavan.Common.Powershell
{
    public partial class PowershellConnection : IPowershellConnection, IDisposable
    {
        /// <summary>
        /// Both the connection timeout and the idle timeout are only stored; the idle timeout is
        /// never set in this class and stays zero.
        /// </summary>
        private static readonly TimeSpan DefaultTimeOut = TimeSpan.FromHours(1);
        private bool _disposed;
        private readonly IPowershellRunspace _connectionFactory;
        private PowershellProxy _proxy;
        private TimeSpan _connectionTimeout;
        private TimeSpan _idleTimeout;
        private PowershellConnectionState _state;

        internal PowershellConnection(IPowershellRunspace connectionFactory)
        {
            this._connectionFactory = connectionFactory;
            SetState(PowershellConnectionState.Closed);
            SetConnectionTimeout(DefaultTimeOut);
        }

        /// <summary>
        /// Does nothing unless the state is Closed, so an Open or Broken connection is not reopened
        /// this way.
        /// </summary>
        public void Open()
        {
            if (State != PowershellConnectionState.Closed) return;
            // Clears the disposed flag so a closed connection can be reopened.
            this._disposed = false;
            OpenConnection();
        }

        internal PowershellProxy Powershell
        {
            get { return _proxy; }
        }

        private void SetProxy(PowershellProxy value)
        {
            this._proxy = value;
        }

        /// <summary>
        /// Gets or sets the amount of time the connection has to establish communications before an error is generated.
        /// </summary>
        public TimeSpan ConnectionTimeout
        {
            get { return this._connectionTimeout; }
        }

        private void SetConnectionTimeout(TimeSpan value)
        {
            this._connectionTimeout = value;
        }

        /// <summary>
        /// Gets or sets the amount of time the connection has to idle before it is released from the connection pool.
        /// </summary>
        public TimeSpan IdleTimeout
        {
            get { return this._idleTimeout; }
        }

        private void SetIdleTimeout(TimeSpan value)
        {
            this._idleTimeout = value;
        }

        private void OpenConnection()
        {
            // The proxy is created before the state becomes Open; if Create throws, the state
            // stays Closed.
            SetProxy(_connectionFactory.Create());
            SetState(PowershellConnectionState.Open);
        }

        /// <summary>
        /// Marking the connection Broken stops it from being reopened through Open, yet
        /// CreateCommand still allows it.
        /// </summary>
        internal void SetBroken()
        {
            SetState(PowershellConnectionState.Broken);
        }

        /// <summary>
        /// Creates and returns a PowerShellCommand object associated with the PowerShellConnection.
        /// </summary>
        public IPowershellCommand CreateCommand()
        {
            if (this._disposed)
                throw new ObjectDisposedException("PowershellConnection");

            // Only Closed is rejected here; a Broken connection still hands out commands.
            if (State == PowershellConnectionState.Closed)
                throw new PowershellException(Resources.PowershellConnectionClosed);

            var result = new PowershellCommand(this);
            return result;
        }

        /// <summary>
        /// Gets the current state of the connection.
        /// </summary>
        public PowershellConnectionState State
        {
            get { return this._state; }
        }

        private void SetState(PowershellConnectionState value)
        {
            this._state = value;
        }

        /// <summary>
        /// Gets the Server name or IP address which provide proxy services.
        /// </summary>
        public string Server
        {
            get { return this._connectionFactory.Server; }
        }

        /// <summary>
        /// Close and Dispose are the same operation.
        /// </summary>
        public void Close()
        {
            Dispose();
        }
    }
}
