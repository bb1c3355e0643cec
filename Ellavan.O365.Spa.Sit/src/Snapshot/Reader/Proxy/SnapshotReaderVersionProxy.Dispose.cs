namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.Proxy
{
    internal partial class SnapshotReaderVersionProxy
    {
        /// <summary>
        /// Lost from the file; written from ClearSnapshotReaderCache and isDisposed: the reader
        /// made for the snapshot's version is closed and the proxy refuses further calls.
        /// </summary>
        public void Dispose()
        {
            if (this.isDisposed)
                return;
            this.isDisposed = true;
            this.ClearSnapshotReaderCache();
        }
    }
}
