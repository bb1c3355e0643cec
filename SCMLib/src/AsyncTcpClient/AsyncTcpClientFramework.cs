namespace SCMLib.AsyncTcpClient
{
    using System;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// The async TCP client framework.
    /// This is a wrapper to .NET framework <see cref="TcpClient"/>
    /// </summary>
    public class AsyncTcpClientFramework : IAsyncTcpClient
    {
        /// <summary>
        /// the wrapped TCP client by this <see cref="IAsyncTcpClient"/>
        /// </summary>
        private readonly TcpClient wrappedClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncTcpClientFramework"/> class.
        /// </summary>
        /// <param name="addressFamily">
        /// The address family.
        /// </param>
        public AsyncTcpClientFramework(AddressFamily addressFamily = AddressFamily.InterNetwork)
        {
            // The address family is fixed for the socket's life; connecting it to an address of
            // the other family fails.
            this.wrappedClient = new TcpClient(addressFamily);
        }

        /// <summary>
        /// The begin connect.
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
            // Only forwards to TcpClient, so the callback, state and errors are those of
            // TcpClient.BeginConnect.
            return this.wrappedClient.BeginConnect(host, port, asyncCallback, state);
        }

        /// <summary>
        /// The begin connect.
        /// </summary>
        /// <param name="ipAddresses">
        /// The ip addresses.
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
            // TcpClient tries the addresses in turn; all of them must match the family given to
            // the constructor.
            return this.wrappedClient.BeginConnect(ipAddresses, port, asyncCallback, state);
        }

        /// <summary>
        /// The begin connect.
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
            // The address family must match the one this client was built with.
            return this.wrappedClient.BeginConnect(ipAddress, port, asyncCallback, state);
        }

        /// <summary>
        /// The close.
        /// </summary>
        public void Close()
        {
            // Close releases the socket; after this the instance cannot connect again.
            this.wrappedClient.Close();
        }

        /// <summary>
        /// The end connect.
        /// </summary>
        /// <param name="asyncResult">
        /// The async result.
        /// </param>
        public void EndConnect(IAsyncResult asyncResult)
        {
            // Rethrows the connect failure, if any. The multi-family client catches it to record
            // that family's error.
            this.wrappedClient.EndConnect(asyncResult);
        }

        /// <summary>
        /// The get stream.
        /// </summary>
        /// <returns>
        /// The <see cref="NetworkStream"/>.
        /// </returns>
        public NetworkStream GetStream()
        {
            // Throws if the client is not connected. Callers should only use this after EndConnect
            // succeeds.
            return this.wrappedClient.GetStream();
        }
    }
}
