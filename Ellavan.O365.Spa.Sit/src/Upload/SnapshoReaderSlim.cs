/*
 * Reads a snapshot file for upload. It lists site collection URLs and, for a given URL, the URL
 * and SharePoint Online id of each object. The URL-to-id map is loaded lazily from the common
 * snapshot reader on the first enumeration and reused afterwards. Disposing releases the
 * underlying reader.
 */
using Ellavan.O365.Spa.Sit.Snapshot;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Upload
{
    public class SnapshoReaderSlim :IDisposable
    {
        private readonly ISnapshotReader _snapshotReader;
        private readonly string _filePath;
        private bool _isCommonInitialized;
        private bool _disposed = false;
        /// <summary>
        /// Maps site collection URL to snapshot id; a duplicate URL in the snapshot makes Add throw
        /// while loading.
        /// </summary>
        private Dictionary<string, int> _urlToIdMap = new Dictionary<string, int>();

        public SnapshoReaderSlim(string filePath)
        {
            _filePath = filePath;

            // Runs on every construction, before the holder below is created.
            Factory.RegisterSnapshotCreationPolicy();

            // The holder is not kept; only the reader it returns is stored and later disposed.
            _snapshotReader = new PathSnapshotHolder(FilePath, new IdleContextLock<string>()).GetReader<ISnapshotReader>();
        }

        public string FilePath => _filePath;

        private void LoadCommonInfo()
        {
            // The map is filled only once; the flag is set only after all sites have been added.
            if (_isCommonInitialized)
                return;

            var snapCommon = _snapshotReader.GetCommonSnapshotReader();

            foreach (var site in snapCommon.GetSiteCollections())
            {
                _urlToIdMap.Add(site.Url, site.Id);
            }

            _isCommonInitialized = true;
        }

        /// <summary>
        /// Iterator: because of yield, loading waits until enumeration begins, not until the call.
        /// </summary>
        public IEnumerable<string> ReadWebs()
        {
            LoadCommonInfo();

            foreach (var kvMap in _urlToIdMap)
            {
                yield return kvMap.Key;
            }
        }

        /// <summary>
        /// Also deferred: the unknown-URL exception appears on the first MoveNext, not at the call.
        /// For example, ReadWebDocuments("x") returns at once, and enumerating it throws if "x" is
        /// not a loaded site collection URL.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> ReadWebDocuments(string web)
        {
            LoadCommonInfo();

            if (!_urlToIdMap.TryGetValue(web, out int id))
                throw new ArgumentOutOfRangeException($"FileName {web} was not found", web, null);

            // Opens the reader for one site collection, using the id found in the map.
            var reader = _snapshotReader.GetSiteCollectionSnapshotReader(id);

            foreach(var item in reader.GetSpoObjects())
            {
                // Each pair holds the object URL as key and its SharePoint Online id as value.
                yield return new KeyValuePair<string, string>(item.Url, item.SharePointOnlineId);
            }
        }

        /// <summary>
        /// Dispose pattern: the _disposed flag makes a second call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only the snapshot reader is released; within this class, disposing is always
                // true because only the public Dispose calls this method.
                if (disposing && _snapshotReader != null)
                {
                    _snapshotReader.Dispose();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

}
