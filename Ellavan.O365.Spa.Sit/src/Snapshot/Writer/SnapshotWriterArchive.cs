/*
 * Adds zip archiving on top of another snapshot writer. Each getter takes the matching writer from
 * the target and wraps it in an archive variant, passing it that writer's resolved paths, the
 * shared ZipArchiveStream, the lock policy and the cache path. On Dispose, the target is disposed
 * and then the version file it produced on disk is copied into the archive.
 */
using System;
using System.IO;
using Ellavan.Common.Compression;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal class SnapshotWriterArchive : ISnapshotWriter
    {
        public SnapshotWriterArchive(
            ISnapshotWriter target,
            IPathResolver targetPathResolver,
            ZipArchiveStream archiveStream,
            ILockPolicy archiveLockPolicy,
            String cachePath)
        {
            if (target == null)
                throw new ArgumentNullException("target");
            if (targetPathResolver == null)
                throw new ArgumentNullException("targetPathResolver");
            if (archiveStream == null)
                throw new ArgumentNullException("archiveStream");
            if (archiveLockPolicy == null)
                throw new ArgumentNullException("archiveLockPolicy");
            // cachePath, unlike the other arguments, is rejected when it is empty as well as when
            // it is null.
            if (String.IsNullOrEmpty(cachePath))
                throw new ArgumentException("Value cannot be null or empty.", "cachePath");

            _target = target;
            _targetPathResolver = targetPathResolver;
            _archive = archiveStream;
            _archiveAccess = archiveLockPolicy;
            _cachePath = cachePath;
        }

        public ICommonWriter GetCommonSnapshotWriter()
        {
            CheckDisposed();

            // The common writer is taken from the target first, so any folder creation or
            // initialization the target performs has finished before the archive wrapper is built.
            return new CommonWriterArchive(
                _target.GetCommonSnapshotWriter(),
                _targetPathResolver.GetCommonPath(),
                _archive,
                _archiveAccess,
                _cachePath);
        }

        public ISiteCollectionWriter GetSiteCollectionSnapshotWriter(Int32 siteCollectionId)
        {
            CheckDisposed();

            // Uses the same siteCollectionId for the target writer and for its path, so the
            // archive wrapper works on the folder the target just prepared.
            return new SiteCollectionWriterArchive(
                _target.GetSiteCollectionSnapshotWriter(siteCollectionId),
                _targetPathResolver.GetSiteCollectionPath(siteCollectionId),
                _archive,
                _archiveAccess,
                _cachePath);
        }

        /// <summary>
        /// Lost from the file; written from CopyToArchive (as 147's SnapshotWriterArchive): the
        /// target finishes first (it writes the version file), then the version file is copied into
        /// the archive, once.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            _target.Dispose();
            CopyToArchive();
            // Set only after the copy succeeds; if target disposal or the copy throws, a later
            // Dispose runs both steps again.
            _isDisposed = true;
        }

        private void CheckDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(null);
        }

        /// <summary>
        /// The same Version path serves as the source file on disk and, through
        /// GetArchiveWriteStream with _cachePath, as the location of the entry in the archive.
        /// </summary>
        private void CopyToArchive()
        {
            //Version
            using (Stream fileStream = Helper.GetFileReadStream(_targetPathResolver.GetCommonPath().Version))
            using (Stream archiveStream = Helper.GetArchiveWriteStream(_targetPathResolver.GetCommonPath().Version, _archive, _cachePath))
            {
                // Copies in chunks of SnapshotConstants.CopyToArchiveBufferSize; both using blocks
                // close their streams even if the copy throws.
                StreamUtils.CopyTo(fileStream, archiveStream, SnapshotConstants.CopyToArchiveBufferSize);
            }
        }

        private readonly ISnapshotWriter _target;
        private readonly IPathResolver _targetPathResolver;
        private readonly ZipArchiveStream _archive;
        private readonly ILockPolicy _archiveAccess;
        private readonly String _cachePath;

        /// <summary>
        /// Checked by CheckDisposed in both getters; it becomes true only at the end of Dispose.
        /// </summary>
        private Boolean _isDisposed;
    }
}
