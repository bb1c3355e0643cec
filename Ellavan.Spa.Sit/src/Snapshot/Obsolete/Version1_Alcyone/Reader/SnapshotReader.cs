/*
 * Hands out readers for the common snapshot and for single site collections, resolving their
 * locations through the injected path resolver. Before building a reader, each getter checks that
 * the resolved folder exists on disk. If the folder is missing, it throws
 * InvalidOperationException naming the path, so callers fail at this point instead of at their
 * first read.
 */
using System;
using System.IO;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{
    internal class SnapshotReader : ISnapshotReader
    {
        private readonly IPathResolver _pathResolver;

        public SnapshotReader(IPathResolver pathResolver)
        {
            if (pathResolver == null)
            {
                throw new ArgumentNullException(nameof(pathResolver));
            }
            _pathResolver = pathResolver;
        }

        public ICommonSnapshotReader GetCommonSnapshotReader()
        {
            var commonFolder = _pathResolver.GetCommonFolder();
            if (!Directory.Exists(commonFolder))
            {
                throw new InvalidOperationException($"Common snapshot folder not found. Path: {commonFolder}");
            }

            return new CommonSnapshotReader(_pathResolver.GetCommonPath());
        }

        /// <summary>
        /// The existence check uses the folder path, but the reader is built from a separate path
        /// object; the resolver supplies both for the same id.
        /// </summary>
        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId)
        {
            var siteCollectionFolder = _pathResolver.GetSiteCollectionFolder(siteCollectionId);
            if (!Directory.Exists(siteCollectionFolder))
            {
                throw new InvalidOperationException($"Site Collection snapshot folder not found. Path: {siteCollectionFolder}");
            }

            return new SiteCollectionSnapshotReader(_pathResolver.GetSiteCollectionPath(siteCollectionId));
        }

        #region Implementation of IDisposable

        /// <summary>
        /// The body is empty, so the resolver is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
