/*
 * Reads a compressed snapshot file to list site collection URLs and, per URL, its objects. A
 * URL-to-id map is filled from the common reader on first use; ReadWebs yields its keys, and
 * ReadWebDocuments resolves a URL to open that site collection's reader. Dispose releases the
 * underlying reader.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Sit.Collect;
using Ellavan.Spa.Sit.Snapshot;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.Reader;

namespace Ellavan.Spa.Sit.Upload
{
    public class SnapshoReaderSlim : IDisposable
    {
        private readonly string _filePath;
        private readonly ISnapshotReader _reader;

        private bool _initialized;
        private readonly Dictionary<string, int> _urlToIdMap = new Dictionary<string, int>();
        private bool _disposed;

        public SnapshoReaderSlim(string filePath)
        {
            _filePath = filePath;
            _reader = Factory.GetCompressedSnapshotReader(FilePath);
        }

        public string FilePath
        {
            get { return _filePath; }
        }        

        /// <summary>
        /// Runs its loop once per instance; Dictionary.Add throws ArgumentException if two site
        /// collections share a URL.
        /// </summary>
        private void Initialize()
        {
            if (_initialized)
                return;

            foreach (var sc in _reader.GetCommonSnapshotReader().GetSiteCollectionProvider())
            {
                _urlToIdMap.Add(sc.Url, sc.Id);
            }

            _initialized = true;
        }

        /// <summary>
        /// Iterator method, so Initialize runs at the first MoveNext rather than when ReadWebs is
        /// called.
        /// </summary>
        public IEnumerable<string> ReadWebs()
        {
            Initialize();

            foreach (var url in _urlToIdMap.Keys)
            {
                yield return url;
            }
        }

        public IEnumerable<KeyValuePair<string, string>> ReadWebDocuments(string web)
        {
            Initialize();

            int scId;
            // Exact, case-sensitive key lookup; being inside an iterator, the exception appears on
            // first enumeration.
            if (!_urlToIdMap.TryGetValue(web, out scId))
                throw new ArgumentOutOfRangeException("web", web, null);

            var sc = _reader.GetSiteCollectionSnapshotReader(scId);
            foreach (var o in sc.GetObjectProvider())
            {
                // Pairs an absolute URL, built by UrlHelper.Combine from the site collection URL
                // and the object's Url, with NativeId as a string.
                var absoluteUrl = UrlHelper.Combine(web, o.Url);
                yield return new KeyValuePair<string, string>(absoluteUrl, o.NativeId.ToString());
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing && _reader != null)
            {
                _reader.Dispose();
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }        
    }
}
