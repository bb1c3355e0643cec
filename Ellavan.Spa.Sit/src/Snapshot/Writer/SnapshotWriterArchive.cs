/*
 * Decorates another snapshot writer so that the writers it hands out also copy into a zip archive.
 * Each returned writer wraps the inner writer's product together with the resolved path, the
 * single ZipArchiveStream, the lock policy and the snapshot date string. All of them therefore
 * write into the same archive. Dispose first disposes the inner writer, then copies the version
 * file from disk into the archive.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;
using Ellavan.Spa.Sit.Snapshot.PathResolver;
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Compression;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    internal class SnapshotWriterArchive : ISnapshotWriter
    {
        private readonly ISnapshotWriter decoratee;
        private readonly IPathResolver pathResolver;
        /// <summary>
        /// This one stream and the lock policy below are shared by every writer this object
        /// returns. The lock is passed on to those writers and is not used here.
        /// </summary>
        private readonly ZipArchiveStream zipArchiveStream;
        private readonly ILockPolicy lockForCopying;
        private readonly string snapshotDateDateTimeString;
        private bool isDisposed;

        public SnapshotWriterArchive(ISnapshotWriter snapshotWriter, IPathResolver pathResolver, ZipArchiveStream zipArchiveStream, ILockPolicy lockPolicy, string snapshotDateDateTimeString)
        {
            this.decoratee = Throw.IfNullElseReturn(snapshotWriter, "snapshotWriter");
            this.pathResolver = Throw.IfNullElseReturn(pathResolver, "pathResolver");
            this.lockForCopying = Throw.IfNullElseReturn(lockPolicy, "lockPolicy");
            this.zipArchiveStream = Throw.IfNullElseReturn(zipArchiveStream, "zipArchiveStream");
            this.snapshotDateDateTimeString = Throw.IfNullOrEmptyElseReturn(snapshotDateDateTimeString, "snapshotDateDateTimeString");
        }

        public ICommonWriter GetCommonSnapshotWriter()
        {
            ThrowDisposedException();

            // The inner writer is called before the archive wrapper is built, so the inner
            // writer's own setup and checks run first.
            return new CommonWriterArchive(this.decoratee.GetCommonSnapshotWriter(), pathResolver.GetCommonPath(), zipArchiveStream, lockForCopying, snapshotDateDateTimeString);
        }

        public ISiteCollectionWriter GetSiteCollectionSnapshotWriter(int siteCollectionId)
        {
            ThrowDisposedException();

            return new SiteCollectionWriterArchive(this.decoratee.GetSiteCollectionSnapshotWriter(siteCollectionId), pathResolver.GetSiteCollectionPath(siteCollectionId), zipArchiveStream, lockForCopying, snapshotDateDateTimeString);
        }

        /// <summary>
        /// Lost from the file; written from CopyVersion: the wrapped writer finishes (it writes the
        /// version file), then the version file is copied into the archive, once.
        /// </summary>
        public void Dispose()
        {
            if (this.isDisposed)
                return;

            // The order matters: CopyVersion reads the version file, which must be on disk once
            // the inner writer is disposed. isDisposed is set last, so if the copy throws, a later
            // Dispose tries again and calls the inner Dispose a second time.
            this.decoratee.Dispose();
            CopyVersion();
            this.isDisposed = true;
        }

        private void ThrowDisposedException()
        {
            if (this.isDisposed)
                throw new ObjectDisposedException(null);
        }

        private void CopyVersion()
        {
            // Both streams are given the same Version path: one reads the file on disk, the other
            // opens an archive entry and is also given the date string.
            using (Stream versionReadStream = Helper.GetFileReadStream(pathResolver.GetCommonPath().Version))
            using (Stream versionWriteStream = Helper.GetArchiveWriteStream(pathResolver.GetCommonPath().Version, zipArchiveStream, snapshotDateDateTimeString))
            {
                // Copies in chunks of SnapshotInfo.CopyToArchiveBufferSize. Both streams are
                // closed by the using blocks, even if the copy throws.
                StreamUtils.CopyTo(versionReadStream, versionWriteStream, SnapshotInfo.CopyToArchiveBufferSize);
            }
        }
    }
}
