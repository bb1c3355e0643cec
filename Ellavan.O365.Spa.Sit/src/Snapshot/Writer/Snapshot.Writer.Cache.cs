/*
 * Caches what the wrapped writer hands out, so that each caller gets the same writer object. The
 * common writer is built once through a lazy provider, and site collection writers are kept per id
 * in a dictionary guarded by m_lockPolicy. Dispose works in this order: it first disposes and
 * removes every cached site collection writer under the lock, then disposes the common writer
 * provider, and then disposes the wrapped writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal class SnapshotWriterCache : ISnapshotWriter
    {
        #region Private Fields

        private readonly ILockPolicy m_lockPolicy;

        private readonly ISnapshotWriter m_snapshotWriter;

        private readonly LazyInitializationDisposableProvider<ICommonWriter> m_commonWriterCache;

        private readonly IDictionary<int, ISiteCollectionWriter> m_siteCollectionWriterCache;

        private bool m_isDisposing;

        private bool m_disposed;

        #endregion Private Fields

        #region Constructors and Destructors

        /// <summary>
        /// Chains to the private constructor so the lock, the provider and the dictionary exist
        /// before the wrapped writer is stored.
        /// </summary>
        public SnapshotWriterCache(ISnapshotWriter snapshotWriter) : this()
        {
            m_snapshotWriter = Throw.IfNullElseReturn(snapshotWriter, nameof(snapshotWriter));
        }

        private SnapshotWriterCache()
        {
            m_lockPolicy = new MonitorResourceLock();
            // The provider is given createCommonWriter, so the common writer it returns is a
            // CommonWriterCache around the wrapped writer's common writer.
            m_commonWriterCache = new LazyInitializationDisposableProvider<ICommonWriter>(createCommonWriter);
            m_siteCollectionWriterCache = new Dictionary<int, ISiteCollectionWriter>();
        }

        #endregion Constructors and Destructors

        #region Public Methods and Operators

        public ICommonWriter GetCommonSnapshotWriter()
        {
            throwIfDisposed();
            return m_commonWriterCache.Get();
        }

        public ISiteCollectionWriter GetSiteCollectionSnapshotWriter(int siteCollectionId)
        {
            throwIfDisposed();
            // This check is only a fast path; addSiteCollectionWriter repeats it under
            // the lock so two threads asking for the same id create one writer.
            ISiteCollectionWriter writer;
            using (new AutoLock(m_lockPolicy))
            {
                if (m_siteCollectionWriterCache.TryGetValue(siteCollectionId, out writer))
                    return writer;
            }
            addSiteCollectionWriter(siteCollectionId);
            // Dictionary reads happen under the same lock as writes.
            using (new AutoLock(m_lockPolicy))
            {
                return m_siteCollectionWriterCache[siteCollectionId];
            }
        }

        #endregion Public Methods and Operators

        #region Methods

        public void Dispose()
        {
            disposingStarted();

            m_commonWriterCache.Dispose();
            m_snapshotWriter.Dispose();
        }

        private void addSiteCollectionWriter(int siteCollectionId)
        {
            using (new AutoLock(m_lockPolicy))
            {
                throwIfDisposing();
                // Another thread may have added this id between the first check and taking the
                // lock.
                if (m_siteCollectionWriterCache.ContainsKey(siteCollectionId))
                    return;
                // The wrapped writer is asked for this id while the lock is held. Concurrent first
                // requests for id 5 therefore produce one call to the inner
                // GetSiteCollectionSnapshotWriter(5) and one SiteCollectionWriterCache.
                m_siteCollectionWriterCache[siteCollectionId] = new SiteCollectionWriterCache(m_snapshotWriter.GetSiteCollectionSnapshotWriter(siteCollectionId));
            }
        }

        private void disposingStarted()
        {
            using (new AutoLock(m_lockPolicy))
            {
                if (m_disposed)
                    return;
                try
                {
                    // The keys are copied to a list first because removing entries while
                    // enumerating the dictionary's own Keys collection would throw an
                    // InvalidOperationException.
                    m_siteCollectionWriterCache.Keys.ToList()
                        .ForEach(
                            (key) =>
                                {
                                    m_siteCollectionWriterCache[key].Dispose();
                                    m_siteCollectionWriterCache.Remove(key);
                                });
                }
                finally
                {
                    // Set in finally so the flag is raised even if a writer's Dispose throws.
                    // After that, addSiteCollectionWriter throws ObjectDisposedException, and a
                    // later call here returns at once.
                    m_disposed = true;
                }
            }
        }

        private void throwIfDisposed() { if (m_isDisposing) throw new ObjectDisposedException(null); }

        private void throwIfDisposing() { if (m_disposed) throw new ObjectDisposedException(null); }

        private ICommonWriter createCommonWriter()
        {
            return new CommonWriterCache(m_snapshotWriter.GetCommonSnapshotWriter());
        }

        #endregion Methods
    }
}
