namespace SCMLib.AsyncTcpClient
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// The async TCP client that can operate on 2 network protocol families, this can be useful
    /// when using a host with more then one IP address but the type(IPv4 or Id6) is already known.
    /// </summary>
    public partial class AsyncTcpClientMultiFamily : IAsyncTcpClient
    {
        /// <summary>
        /// A flag to indicate if this client should throw aggregate
        /// exceptions in the end of the connect operation or just 
        /// the first exception that encountered;
        /// </summary>
        private readonly bool throwAggregateException;

        /// <summary>
        /// A synchronization object
        /// </summary>
        private readonly object syncObject;

        /// <summary>
        /// Holds the list of connections for the wrapped <see cref="IAsyncTcpClient"/>;
        /// </summary>
        private readonly List<Connection> connections;

        /// <summary>
        /// Holds the successful result connection of this <see cref="IAsyncTcpClient"/>;
        /// </summary>
        private Connection resultConnection;

        /// <summary>
        /// Holds the async return result AsyncTcpClientMultiFamily.
        /// </summary>
        private ManualAsyncResult result;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncTcpClientMultiFamily"/> class.
        /// </summary>
        /// <param name="throwAggregateException">
        /// The throw Aggregate Exception.
        /// </param>
        public AsyncTcpClientMultiFamily(bool throwAggregateException = false)
            : this()
        {
            // When true, EndConnect throws System.AggregateException with every connection's
            // error; when false, it throws only the first error collected.
            this.throwAggregateException = throwAggregateException;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="AsyncTcpClientMultiFamily"/> class from being
        /// created.
        /// </summary>
        private AsyncTcpClientMultiFamily()
        {
            // Public calls and socket callbacks all lock on this object, so connections,
            // resultConnection and result are only changed under the lock.
            this.syncObject = new object();
            this.connections = new List<Connection>();
        }

        /// <summary>
        /// See <see cref="IAsyncTcpClient"/> for more information;
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="asyncCallback">
        /// The async callback.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <returns>
        /// The <see cref="IAsyncResult"/>.
        /// </returns>
        public IAsyncResult BeginConnect(string host, int port, AsyncCallback asyncCallback, object state)
        {
            lock (this.syncObject)
            {
                // Each BeginConnect first closes everything from an earlier attempt, so one
                // instance runs only one connect at a time.
                return this.InternalBeginConnect(host, port, asyncCallback, state);
            }
        }

        /// <summary>
        /// See <see cref="IAsyncTcpClient"/> for more information;
        /// </summary>
        /// <param name="ipAddress">
        /// The IP address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="asyncCallback">
        /// The async callback.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <returns>
        /// The <see cref="IAsyncResult"/>.
        /// </returns>
        public IAsyncResult BeginConnect(IPAddress ipAddress, int port, AsyncCallback asyncCallback, object state)
        {
            lock (this.syncObject)
            {
                return this.InternalBeginConnect(ipAddress, port, asyncCallback, state);
            }
        }

        /// <summary>
        /// See <see cref="IAsyncTcpClient"/> for more information;
        /// </summary>
        /// <param name="ipAddresses">
        /// The IP addresses.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="asyncCallback">
        /// The async callback.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <returns>
        /// The <see cref="IAsyncResult"/>.
        /// </returns>
        public IAsyncResult BeginConnect(
            IPAddress[] ipAddresses,
            int port,
            AsyncCallback asyncCallback,
            object state)
        {
            lock (this.syncObject)
            {
                return this.InternalBeginConnect(ipAddresses, port, asyncCallback, state);
            }
        }

        /// <summary>
        /// See <see cref="IAsyncTcpClient"/> for more information;
        /// </summary>
        public void EndConnect(IAsyncResult asyncResult)
        {
            lock (this.syncObject)
            {
                this.InternalEndConnect(asyncResult);
            }
        }

        /// <summary>
        /// See <see cref="IAsyncTcpClient"/> for more information;
        /// </summary>
        public NetworkStream GetStream()
        {
            lock (this.syncObject)
            {
                return this.InternalGetStream();
            }
        }

        /// <summary>
        /// See <see cref="IAsyncTcpClient"/> for more information;
        /// </summary>
        public void Close()
        {
            lock (this.syncObject)
            {
                this.InternalClose();
            }
        }

        /// <summary>
        /// The connection connect callback.
        /// </summary>
        /// <param name="asyncConnectionResult">
        /// The async connection result.
        /// </param>
        private void AsyncConnectionConnectCallback(IAsyncResult asyncConnectionResult)
        {
            lock (this.syncObject)
            {
                // Socket completions arrive on thread-pool threads; the lock orders them against
                // each other and against EndConnect and Close.
                this.InternalAsyncConnectionConnectCallback(asyncConnectionResult);
            }
        }

        /// <summary>
        /// Internal begin connect for host;
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="asyncCallback">
        /// The async callback.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <returns>
        /// The <see cref="IAsyncResult"/>.
        /// </returns>
        private IAsyncResult InternalBeginConnect(string host, int port, AsyncCallback asyncCallback, object state)
        {
            // Drops any earlier sockets and result before a new result is created, so old
            // callbacks cannot find their connection anymore.
            this.InternalClose();
            this.CreateManualAsyncResult(asyncCallback, state);

            // The initialize the two clients.
            this.CreateConnection(host, port, AddressFamily.InterNetwork);
            // Both families start in parallel; the first one to succeed wins, and the other is
            // closed.
            this.CreateConnection(host, port, AddressFamily.InterNetworkV6);
            // If both BeginConnect calls threw at once, no callback will come, so the result has
            // to be completed here.
            this.CheckIfShouldCompleteManualAsyncResult();
            return this.result;
        }

        /// <summary>
        /// Internal begin connect that accepts an IP address;
        /// </summary>
        /// <param name="ipAddress">
        /// The IP address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="asyncCallback">
        /// The async callback.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <returns>
        /// The <see cref="IAsyncResult"/>.
        /// </returns>
        private IAsyncResult InternalBeginConnect(
            IPAddress ipAddress,
            int port,
            AsyncCallback asyncCallback,
            object state)
        {
            this.InternalClose();
            this.CreateManualAsyncResult(asyncCallback, state);

            // initialize the clients.
            this.CreateConnection(ipAddress, port);

            // Check if all connections returned false
            this.CheckIfShouldCompleteManualAsyncResult();
            // May already be completed if the only connection failed synchronously.
            return this.result;
        }

        /// <summary>
        /// Internal begin connect that accept an array of IP addresses;
        /// </summary>
        /// <param name="ipAddresses">
        /// The IP addresses.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="asyncCallback">
        /// The async callback.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <returns>
        /// The <see cref="IAsyncResult"/>.
        /// </returns>
        private IAsyncResult InternalBeginConnect(
            IPAddress[] ipAddresses,
            int port,
            AsyncCallback asyncCallback,
            object state)
        {
            this.InternalClose();
            this.CreateManualAsyncResult(asyncCallback, state);

            // Separate the IP addresses to IPv4 and IPv6.
            var iPv4 = new List<IPAddress>();
            var iPv6 = new List<IPAddress>();

            // Anything that is not IPv6 goes into the IPv4 list.
            for (var i = 0; i < ipAddresses.Length; i++)
            {
                (ipAddresses[i].AddressFamily == AddressFamily.InterNetworkV6 ? iPv6 : iPv4).Add(ipAddresses[i]);
            }

            // When both lists are empty, an IPv4 connection is still made with an empty array, so
            // its error is recorded and the result completes instead of hanging.
            if (iPv4.Count > 0 || iPv6.Count <= 0)
            {
                this.CreateConnection(iPv4.ToArray(), port, AddressFamily.InterNetwork);
            }

            if (iPv6.Count > 0)
            {
                this.CreateConnection(iPv6.ToArray(), port, AddressFamily.InterNetworkV6);
            }

            // Completes at once if every BeginConnect threw synchronously.
            this.CheckIfShouldCompleteManualAsyncResult();
            return this.result;
        }

        /// <summary>
        /// The create manual async result.
        /// </summary>
        /// <param name="asyncCallback">
        /// The async callback.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        private void CreateManualAsyncResult(AsyncCallback asyncCallback, object state)
        {
            // Completion is only ever signalled from this class, either from a socket callback or
            // after all connections fail.
            this.result = new ManualAsyncResult(asyncCallback, state)
                              {
                                  CompletedSynchronously = false
                              };
        }

        /// <summary>
        /// The create connection.
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="addressFamily">
        /// The address family.
        /// </param>
        private void CreateConnection(string host, int port, AddressFamily addressFamily)
        {
            var connection = new Connection();
            connection.SetConnectionWrapper(this.BuildClientByAddressFamily(addressFamily));

            Connection conn = connection;
            try
            {
                // No state is passed; the callback finds the owning connection by matching the
                // async result by reference.
                conn.SetAsyncResult(conn.GetConnectionWrapper().BeginConnect(
                                       host,
                                       port,
                                       this.AsyncConnectionConnectCallback,
                                       null));
            }
            catch (Exception e)
            {
                //// save the error
                //// set the client status to done with error
                conn.SetException(e);
                // The exception is kept so EndConnect can report it when no family connects.
                conn.SetStatus(TaskStatus.HaveError);
            }

            //// add Connection in any case (in case of exception it will be cached later)
            this.connections.Add(conn);
        }

        /// <summary>
        /// The create connection.
        /// </summary>
        /// <param name="ipAddress">
        /// The IP address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        private void CreateConnection(IPAddress ipAddress, int port)
        {
            var connection = new Connection();
            var addressFamily = ipAddress.AddressFamily;
            connection.SetConnectionWrapper(this.BuildClientByAddressFamily(addressFamily));

            Connection conn = connection;
            try
            {
                conn.SetAsyncResult(conn.GetConnectionWrapper().BeginConnect(
                                       ipAddress,
                                       port,
                                       this.AsyncConnectionConnectCallback,
                                       null));
            }
            catch (Exception ex)
            {
                conn.SetException(ex);
                // A failed start counts as done with error, so AreAllConnectionDoneWithError can
                // complete the result.
                conn.SetStatus(TaskStatus.HaveError);
            }

            //// add in any case
            this.connections.Add(conn);
        }

        /// <summary>
        /// The create connection.
        /// </summary>
        /// <param name="ipAddresses">
        /// The IP addresses.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="addressFamily">
        /// The address family.
        /// </param>
        private void CreateConnection(IPAddress[] ipAddresses, int port, AddressFamily addressFamily)
        {
            var connection = new Connection();
            connection.SetConnectionWrapper(this.BuildClientByAddressFamily(addressFamily));

            Connection conn = connection;
            try
            {
                conn.SetAsyncResult(conn.GetConnectionWrapper().BeginConnect(
                                       ipAddresses,
                                       port,
                                       this.AsyncConnectionConnectCallback,
                                       null));
            }
            catch (Exception ex)
            {
                conn.SetStatus(TaskStatus.HaveError);
                conn.SetException(ex);
            }

            //// add in any case
            this.connections.Add(conn);
        }

        /// <summary>
        /// The build client by address family.
        /// </summary>
        /// <param name="addressFamily">
        /// The address family.
        /// </param>
        /// <returns>
        /// The <see cref="IAsyncTcpClient"/>.
        /// </returns>
        private IAsyncTcpClient BuildClientByAddressFamily(AddressFamily addressFamily)
        {
            // Each connection gets its own TcpClient socket bound to a single family.
            return new AsyncTcpClientFramework(addressFamily);
        }

        /// <summary>
        /// The internal end connect.
        /// </summary>
        /// <param name="asyncResult">
        /// The async result.
        /// </param>
        private void InternalEndConnect(IAsyncResult asyncResult)
        {
            // Handles callers that reach EndConnect before a callback ran: any still-working
            // connection is ended here. This can block until that socket finishes.
            this.FindConnectionThatCompletedConnect();

            this.CheckIfHaveSuccessfullConnectionAndThrow();
        }

        /// <summary>
        /// The find connection that completed connect.
        /// </summary>
        private void FindConnectionThatCompletedConnect()
        {
            Connection connection = null;
            foreach (Connection conn in this.connections)
            {
                connection = conn;

                // Stops at the first success. The others were already closed and removed by
                // IsConnectionSuccessful.
                if (this.TryCompleteConnect(connection))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The check if have successfully connection and throw.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// </exception>
        /// <exception cref="Exception">
        /// </exception>
        /// <exception cref="AggregateException">
        /// </exception>
        private void CheckIfHaveSuccessfullConnectionAndThrow()
        {
            // A null result connection means no family connected, so EndConnect must throw.
            if (this.resultConnection == null)
            {
                ////  Couldn't find connection that completed the TCP connect.
                //// We have to throw exception that holds the inner exceptions
                this.ThrowBuiltException();
            }
        }

        /// <summary>
        /// Throws the exceptions collected from the connections, either as an aggregate
        /// exception or just the first one.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// if no connection holds an exception.
        /// </exception>
        private void ThrowBuiltException()
        {
            var exceptions = new List<Exception>();
            // Only connections still in the list are seen. The winner has been removed, but
            // failures stay until the next close.
            for (var i = 0; i < this.connections.Count; i++)
            {
                if (this.connections[i].GetException() != null)
                {
                    exceptions.Add(this.connections[i].GetException());
                }
            }

            // This can happen if EndConnect is called after Close or after a new BeginConnect
            // cleared the list.
            if (exceptions.Count <= 0)
            {
                throw new InvalidOperationException("No connection completed the connect operation.");
            }

            // The fully qualified System.AggregateException is used here, not
            // SCMLib.AggregateException.
            throw this.throwAggregateException ? new System.AggregateException(exceptions) : exceptions[0];
        }

        /// <summary>
        /// Handles the completion of the connect operation of one of the connections.
        /// </summary>
        /// <param name="asyncConnectionResult">
        /// The async connection result.
        /// </param>
        private void InternalAsyncConnectionConnectCallback(IAsyncResult asyncConnectionResult)
        {
            Connection connection = this.FindConnectionByAsyncResult(asyncConnectionResult);
            // Late callbacks from connections already closed or replaced by a new BeginConnect are
            // ignored.
            if (connection == null)
            {
                return;
            }

            // A failed connection may have been the last one still working; in that case the
            // overall result must complete now.
            if (!this.TryCompleteConnect(connection))
            {
                this.CheckIfShouldCompleteManualAsyncResult();
            }
        }

        /// <summary>
        /// Finds the connection that owns the given async result.
        /// </summary>
        /// <param name="asyncResult">
        /// The async result.
        /// </param>
        /// <returns>
        /// The <see cref="Connection"/>, or null if none was found.
        /// </returns>
        private Connection FindConnectionByAsyncResult(IAsyncResult asyncResult)
        {
            for (var i = 0; i < this.connections.Count; i++)
            {
                // Reference equality is used because async results have no value identity.
                if (ReferenceEquals(this.connections[i].GetAsyncResult(), asyncResult))
                {
                    return this.connections[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The complete result if all connections completed with error.
        /// </summary>
        private void CheckIfShouldCompleteManualAsyncResult()
        {
            // A successful connection completes the result in TryCompleteConnect; this path covers
            // only the case where everything failed.
            if (this.AreAllConnectionDoneWithError())
            {
                //// The result of the entire function should be completed now because
                //// all connections are done with error.
                //// This probably won't happen, but we need to check to prevent deadlock (EndConnect never called).
                this.CompleteManualAsyncResult();
            }
        }

        /// <summary>
        /// The are all connection done with error.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool AreAllConnectionDoneWithError()
        {
            // With an empty list this returns true, so the result completes.
            for (var i = 0; i < this.connections.Count; i++)
            {
                if (this.connections[i].GetStatus() != TaskStatus.HaveError)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The try complete connect.
        /// </summary>
        /// <param name="conn">
        /// The connection.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool TryCompleteConnect(Connection conn)
        {
            // The Working check ensures EndConnect is called on each socket's async result only
            // once, whether from the callback or from InternalEndConnect.
            if (conn.GetStatus() == TaskStatus.Working && this.CompleteConnect(conn))
            {
                // Only the first success gets here, because IsConnectionSuccessful requires
                // resultConnection to be null.
                this.CompleteManualAsyncResult();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The complete connect.
        /// </summary>
        /// <param name="conn">
        /// The connection.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool CompleteConnect(Connection conn)
        {
            try
            {
                // Ending a socket that CloseAllConnections already closed throws; that is recorded
                // as an error, not treated as a success.
                conn.GetConnectionWrapper().EndConnect(conn.GetAsyncResult());
                conn.SetStatus(TaskStatus.Successfull);
            }
            catch (Exception e)
            {
                conn.SetException(e);
                conn.SetStatus(TaskStatus.HaveError);
            }

            return this.IsConnectionSuccessful(conn);
        }

        /// <summary>
        /// The is connection successful.
        /// </summary>
        /// <param name="conn">
        /// The connection.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool IsConnectionSuccessful(Connection conn)
        {
            // A second family that succeeds after the winner returns false here and is not closed
            // by this path.
            if (conn.GetStatus() == TaskStatus.Successfull && this.resultConnection == null)
            {
                this.SetSuccessfulConnection(conn);
                // Must run after SetSuccessfulConnection removes the winner from the list, or the
                // winning socket would be closed too.
                this.CloseAllConnections();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The set successful connection.
        /// </summary>
        /// <param name="conn">
        /// The connection.
        /// </param>
        private void SetSuccessfulConnection(Connection conn)
        {
            this.resultConnection = conn;
            // Removing the winner keeps it out of CloseAllConnections and ThrowBuiltException.
            this.connections.Remove(conn);
        }

        /// <summary>
        /// Completes the connect if need to, by completing the result.
        /// </summary>
        private void CompleteManualAsyncResult()
        {
            // The result is null after Close, so a late completion has nothing to signal.
            if (this.result == null)
            {
                //// this shouldn't happen.
                return;
            }

            // IsCompleted and the wait handle are set before the callback runs, so a callback that
            // calls EndConnect sees a completed result.
            this.result.IsCompleted = true;
            this.result.AsyncWaitHandleEvent.Set();
            var callback = this.result.AsyncCallback;
            if (callback == null)
            {
                return;
            }

            // The user callback runs while the lock is held; it can call EndConnect on this
            // instance because Monitor is re-entrant on the same thread.
            callback(this.result);
        }

        /// <summary>
        /// Gets the network stream of the underlying connection;
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException">
        /// if dual mode client wasn't connected.
        /// </exception>
        private NetworkStream InternalGetStream()
        {
            if (this.resultConnection == null)
            {
                throw new InvalidOperationException("The client is not connected.");
            }

            // Only the winning connection's stream is returned; the other family's socket was
            // already closed.
            return this.resultConnection.GetConnectionWrapper().GetStream();
        }

        /// <summary>
        /// Internal close;
        /// </summary>
        private void InternalClose()
        {
            // Order matters: closing pending sockets before dropping the result means their
            // callbacks then find no connection, or see a null result.
            this.CloseAllConnections();
            this.CloseResultConnection();
            this.DisposeResult();
        }

        /// <summary>
        /// The close all connections.
        /// </summary>
        private void CloseAllConnections()
        {
            // The list is walked backwards so RemoveAt does not shift the entries still to be
            // visited.
            for (var i = this.connections.Count - 1; i > -1; i--)
            {
                this.CloseConnection(this.connections[i]);
                this.connections.RemoveAt(i);
            }
        }

        /// <summary>
        /// The close result connection.
        /// </summary>
        private void CloseResultConnection()
        {
            if (this.resultConnection != null)
            {
                this.CloseConnection(this.resultConnection);
                this.resultConnection = null;
            }
        }

        /// <summary>
        /// The close connection.
        /// </summary>
        /// <param name="connection">
        /// The connection.
        /// </param>
        private void CloseConnection(Connection connection)
        {
            try
            {
                // Close runs during cleanup and from callbacks, so any error here is swallowed to
                // keep the caller's own flow going.
                connection.GetConnectionWrapper().Close();
            }
            catch
            {
                // Explicitly requested to not throw exceptions here.
                // Eat all exceptions.
            }
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        private void DisposeResult()
        {
            if (this.result != null)
            {
                //// no longer need the result handle, just manual dispose
                this.result.AsyncWaitHandleEvent.Close();
                // A callback that runs later sees null and does not signal a closed handle.
                this.result = null;
            }
        }

        /// <summary>
        /// The result connection conservation.
        /// </summary>
        private sealed class Connection
        {
            /// <summary>
            /// The exception.
            /// </summary>
            private Exception exception;

            /// <summary>
            /// The async result.
            /// </summary>
            private IAsyncResult asyncResult;

            /// <summary>
            /// The connection wrapper.
            /// </summary>
            private IAsyncTcpClient connectionWrapper;

            /// <summary>
            /// The status of this <see cref="Connection"/>.
            /// </summary>
            private TaskStatus status;

            /// <summary>
            /// The get exception.
            /// </summary>
            /// <returns>
            /// The <see cref="Exception"/>.
            /// </returns>
            public Exception GetException()
            {
                return this.exception;
            }

            /// <summary>
            /// The set exception.
            /// </summary>
            /// <param name="ex">
            /// The ex.
            /// </param>
            public void SetException(Exception ex)
            {
                this.exception = ex;
            }

            /// <summary>
            /// The get async result.
            /// </summary>
            /// <returns>
            /// The <see cref="IAsyncResult"/>.
            /// </returns>
            public IAsyncResult GetAsyncResult()
            {
                return this.asyncResult;
            }

            /// <summary>
            /// The set async result.
            /// </summary>
            /// <param name="asyncResult">
            /// The async result.
            /// </param>
            public void SetAsyncResult(IAsyncResult asyncResult)
            {
                this.asyncResult = asyncResult;
            }

            /// <summary>
            /// The get connection wrapper.
            /// </summary>
            /// <returns>
            /// The <see cref="IAsyncTcpClient"/>.
            /// </returns>
            public IAsyncTcpClient GetConnectionWrapper()
            {
                return this.connectionWrapper;
            }

            /// <summary>
            /// The set async tcp client.
            /// </summary>
            /// <param name="connectionWrapper">
            /// The connection wrapper.
            /// </param>
            public void SetConnectionWrapper(IAsyncTcpClient connectionWrapper)
            {
                this.connectionWrapper = connectionWrapper;
            }

            /// <summary>
            /// The get status.
            /// </summary>
            /// <returns>
            /// The <see cref="TaskStatus"/>.
            /// </returns>
            public TaskStatus GetStatus()
            {
                // Starts as the enum's default value; the code relies on that default being
                // Working for a connection whose BeginConnect did not throw.
                return this.status;
            }

            /// <summary>
            /// The set status.
            /// </summary>
            /// <param name="status">
            /// The status.
            /// </param>
            public void SetStatus(TaskStatus status)
            {
                this.status = status;
            }
        }
    }
}
