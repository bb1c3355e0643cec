/*
 * Guards disposal of a wrapped snapshot writer, so that concurrent or repeated Dispose calls reach
 * the inner writer at most once after one of them succeeds. The getter methods take no lock. Each
 * call wraps the inner writer's result in a new thread-safe common or site collection writer.
 */
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal class SnapshotWriterThreadSafe : ISnapshotWriter
    {
        #region Private Fields

        private readonly ISnapshotWriter m_snapshotWriter;

        private readonly object m_lock;

        private bool m_isDisposed;

        #endregion Private Fields

        #region Constructors and Destructors

        public SnapshotWriterThreadSafe(ISnapshotWriter snapshotWriter)
        {
            m_snapshotWriter = Throw.IfNullElseReturn(snapshotWriter, nameof(snapshotWriter));
            m_lock = new object();
        }

        #endregion Constructors and Destructors

        #region Public Methods and Operators

        public ICommonWriter GetCommonSnapshotWriter()
        {
            return new CommonWriterThreadSafe(m_snapshotWriter.GetCommonSnapshotWriter());
        }

        public ISiteCollectionWriter GetSiteCollectionSnapshotWriter(int siteCollectionId)
        {
            return new SiteCollectionWriterThreadSafe(m_snapshotWriter.GetSiteCollectionSnapshotWriter(siteCollectionId));
        }

        #endregion Public Methods and Operators

        #region Methods

        public void Dispose()
        {
            // Unlocked fast path for the common case of an already disposed writer. The check is
            // repeated under the lock, because two threads can both pass this one.
            if (m_isDisposed)
                return;
            lock (m_lock)
            {
                if (m_isDisposed)
                    return;
                m_snapshotWriter.Dispose();
                // Set only after the inner Dispose returns. If that call throws, the flag stays
                // false and a later Dispose tries again.
                m_isDisposed = true;
            }
        }

        #endregion Methods
    }
}
