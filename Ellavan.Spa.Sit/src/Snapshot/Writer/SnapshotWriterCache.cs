using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    /// <summary>
    /// Provides access to the cached <see cref="ISnapshotWriter"/>.
    /// </summary>
    /// <remarks>
    /// A call to the <see cref="ISnapshotWriter"/> methods will create a new item or return the old one.
    /// All following subsequent calls will return this item.
    /// Thread safe.
    /// </remarks>
    internal class SnapshotWriterCache : ISnapshotWriter
    {
        /// <summary>
        /// Guards creation of site collection writers and reads of the dictionary.
        /// </summary>
        private readonly object _lock;
        private readonly ISnapshotWriter _snapshotWriter;
        /// <summary>
        /// Keyed by site collection id; an entry once added is never replaced or removed, so every
        /// later call gets the same writer.
        /// </summary>
        private readonly IDictionary<int, ISiteCollectionWriter> _siteCollectionCache;
        private Ellavan.Common.Sit.Provider.IProvider<ICommonWriter> _commonWriterCache;

        public SnapshotWriterCache(ISnapshotWriter snapshotWriter) : this()
        {
            if (snapshotWriter == null)
            {
                throw new ArgumentNullException($"{nameof(snapshotWriter)}");
            }

            _snapshotWriter = snapshotWriter;
            // The common writer is made only on the first Get call, and later calls reuse it.
            _commonWriterCache = new Ellavan.Common.Sit.Provider.LazyInitializationProvider<ICommonWriter>(() => new CommonWriterCache(_snapshotWriter.GetCommonSnapshotWriter()));
        }

        private SnapshotWriterCache()
        {
            _lock = new object();
            _siteCollectionCache = new Dictionary<int, ISiteCollectionWriter>();
        }

        /// <inheritdoc />
        public ICommonWriter GetCommonSnapshotWriter()
        {
            return _commonWriterCache.Get();
        }

        /// <inheritdoc />
        public ISiteCollectionWriter GetSiteCollectionSnapshotWriter(int siteCollectionId)
        {
            // Dictionary reads happen under the same lock as writes.
            lock (_lock)
            {
                if (!_siteCollectionCache.ContainsKey(siteCollectionId))
                {
                    CreateSiteCollectionSnapshotWriter(siteCollectionId);
                }

                return _siteCollectionCache[siteCollectionId];
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposes only the wrapped writer; cached writers stay in the dictionary.
            _snapshotWriter.Dispose();
        }

        private void CreateSiteCollectionSnapshotWriter(int siteCollectionId)
        {
            lock (_lock)
            {
                // Repeated check so that two threads asking for the same id at once create only
                // one writer.
                if (!_siteCollectionCache.ContainsKey(siteCollectionId))
                {
                    _siteCollectionCache[siteCollectionId] = new SiteCollectionWriterCache(_snapshotWriter.GetSiteCollectionSnapshotWriter(siteCollectionId));
                }
            }
        }
    }
}
