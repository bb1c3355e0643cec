/*
 * Creates per-folder snapshot readers from a path resolver. Each getter first checks that the
 * folder the resolver names exists, throws InvalidOperationException if it does not, and then
 * builds the reader from the resolver's separate path object for that same folder.
 */
using System;
using System.IO;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    /// <summary>
    /// Snapshot reader that creates readers for the common and site collection snapshot folders.
    /// </summary>
    internal class SnapshotReader : ISnapshotReader
    {
        private readonly IPathResolver _pathResolver;

        public SnapshotReader(IPathResolver snapshotResolver)
        {
            if (snapshotResolver == null) throw new ArgumentNullException(nameof(snapshotResolver));
            _pathResolver = snapshotResolver;
        }

        #region ISnapshotReader Members

        public ICommonSnapshotReader GetCommonSnapshotReader()
        {
            var path = _pathResolver.GetCommonFolder();
            // Only existence is checked here; the folder's contents are not examined before the
            // reader is created.
            if (!Directory.Exists(path))
            {
                throw new InvalidOperationException("Cannot create CommonSnapshotReader, folder " + path + " is invalid.");
            }
            return new CommonSnapshotReader(_pathResolver.GetCommonPath());
        }

        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId)
        {
            var path = _pathResolver.GetSiteCollectionFolder(siteCollectionId);
            if (!Directory.Exists(path))
            {
                throw new InvalidOperationException("Cannot create SiteCollectionSnapshotReader, folder " + path + " is invalid.");
            }
            return new SiteCollectionSnapshotReader(_pathResolver.GetSiteCollectionPath(siteCollectionId));
        }

        /// <summary>
        /// Holds no resources of its own, so disposing does nothing.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
