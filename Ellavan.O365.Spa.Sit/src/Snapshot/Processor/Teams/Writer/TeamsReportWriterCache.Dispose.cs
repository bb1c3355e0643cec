namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    internal partial class TeamsReportWriterCache
    {
        /// <summary>
        /// Lost from the file; written from disposeWriters: the cached writers and the inner one
        /// are closed, once.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            disposeWriters();
        }
    }
}
