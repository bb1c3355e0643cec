/*
 * Wraps another snapshot writer so that every writer it hands out is itself a thread-safe wrapper,
 * and so that disposing the wrapped writer happens under a lock. Each Get call builds a fresh
 * wrapper around a fresh inner writer, and nothing is cached here.
 */
namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    /// <summary>
    /// Provides thread safe access to the snapshot.
    /// </summary>
    internal class SnapshotWriterThreadSafe : ISnapshotWriter
    {
        /// <summary>
        /// Dispose is the only member that takes this lock; the two Get methods call the wrapped
        /// writer without it.
        /// </summary>
        private readonly object _lock;
        private readonly ISnapshotWriter _snapshotWriter;

        public SnapshotWriterThreadSafe(ISnapshotWriter snapshotWriter) : this()
        {
            _snapshotWriter = Ellavan.Common.Sit.Throw.IfNullElseReturn(snapshotWriter, $"{nameof(snapshotWriter)}");
        }

        private SnapshotWriterThreadSafe()
        {
            _lock = new object();
        }

        /// <inheritdoc />
        public ICommonWriter GetCommonSnapshotWriter()
        {
            return new CommonWriterThreadSafe(_snapshotWriter.GetCommonSnapshotWriter());
        }

        /// <inheritdoc />
        public ISiteCollectionWriter GetSiteCollectionSnapshotWriter(int siteCollectionId)
        {
            return new SiteCollectionWriterThreadSafe(_snapshotWriter.GetSiteCollectionSnapshotWriter(siteCollectionId));
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Holding the lock stops two concurrent Dispose calls from running the inner Dispose
            // at the same moment.
            lock (_lock)
            {
                _snapshotWriter.Dispose();
            }
        }
    }
}
