namespace Ellavan.Common.Powershell
{
    public partial class PowershellConnection
    {
        /// <summary>
        /// Disposes the proxy (and with it the runspace and the remote session) and leaves the
        /// connection Closed, so that Open can build it again.
        /// </summary>
        public void Dispose()
        {
            if (this._disposed) return;
            this._proxy?.Dispose();
            SetProxy(null);
            SetState(PowershellConnectionState.Closed);
            this._disposed = true;
        }
    }
}
