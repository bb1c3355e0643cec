namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    internal partial class TeamsReportWriterArchive
    {
        /// <summary>
        /// Lost from the file; written from initVersion (as 147's SnapshotWriterArchive): the inner
        /// writer finishes first (it writes the version file), then the version file is copied into
        /// the archive, once.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            reportWriter.Dispose();
            initVersion();
            disposed = true;
        }
    }
}
