/*
 * Forwards sub-reader requests unchanged to the wrapped snapshot reader. It makes Dispose call the
 * wrapped reader's Dispose at most once, even when several threads call it, by using
 * double-checked locking on a monitor-based lock.
 */
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.Decorators
{
    internal class SnapshotReaderDisposeOnceDecorator : ISnapshotReader
    {
        private readonly ILockPolicy synchronizationObject;
        private readonly ISnapshotReader wrappedReader;

        /// <summary>
        /// Volatile because the first check in Dispose reads it without the lock while another
        /// thread may set it under the lock.
        /// </summary>
        private volatile bool isDisposed;

        public SnapshotReaderDisposeOnceDecorator(ISnapshotReader wrappedReader)
            : this()
        {
            this.wrappedReader = wrappedReader.IfNullElseReturn(nameof(wrappedReader));
        }

        /// <summary>
        /// Chained from the public constructor so that the lock object exists before the wrapped
        /// reader is stored.
        /// </summary>
        private SnapshotReaderDisposeOnceDecorator()
        {
            synchronizationObject = new MonitorResourceLock();
        }

        public ICommonReader GetCommonSnapshotReader()
        {
            return wrappedReader.GetCommonSnapshotReader();
        }

        public ISiteCollectionReader GetSiteCollectionSnapshotReader(int index)
        {
            return wrappedReader.GetSiteCollectionSnapshotReader(index);
        }

        public void Dispose()
        {
            // Fast path: once disposed, later calls return without taking the lock.
            if (isDisposed)
                return;
            using (new AutoLock(synchronizationObject))
            {
                // Checked again under the lock because another thread may have finished disposing
                // between the first check and acquiring the lock.
                if (isDisposed)
                    return;
                try
                {
                    wrappedReader.Dispose();
                }
                finally
                {
                    // Set in finally so a wrapped Dispose that throws is not retried; the
                    // exception still propagates to the first caller.
                    isDisposed = true;
                }
            }
        }
    }
}
