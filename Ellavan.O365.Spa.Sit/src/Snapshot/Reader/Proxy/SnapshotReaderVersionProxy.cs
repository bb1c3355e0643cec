/*
 * Defers creating the real snapshot reader until it is first needed, then picks which reader to
 * build from the format version recorded inside the snapshot archive. On the first
 * GetCommonSnapshotReader or GetSiteCollectionSnapshotReader call, the archive at the snapshot
 * directory path is opened and the first record of the version file named by the path resolver is
 * read. The factory policy is then asked for a reader matching that version. The created reader is
 * cached and later calls are forwarded to it, with a monitor lock guarding creation and clearing
 * of the cache.
 */
using Ellavan.Common.Compression;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Snapshot.CSV;
using System;
using System.Data;
using System.IO;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.Proxy
{
    internal partial class SnapshotReaderVersionProxy : ISnapshotReader
    {
        private readonly string snapshotDirectoryPath;
        private readonly IPathResolver pathResolver;
        /// <summary>
        /// Builds the concrete reader from the detected version, the directory path, the path
        /// resolver and a file lock.
        /// </summary>
        private readonly IContextCreationPolicy<ISnapshotReader, Version, string, IPathResolver, ILockPolicy> snapshotReaderFactoryPolicy;
        /// <summary>
        /// Guards the cached reader field; it is separate from the file lock made in
        /// CreateSnapshotReader.
        /// </summary>
        private readonly ILockPolicy lockPolicy;
        private ISnapshotReader snapshotReader;
        private bool isDisposed;

        public SnapshotReaderVersionProxy(string snapshotDirectoryPath, IPathResolver pathResolver, IContextCreationPolicy<ISnapshotReader, Version, string, IPathResolver, ILockPolicy> snapshotReaderFactoryPolicy)
        {
            this.snapshotDirectoryPath = snapshotDirectoryPath;
            this.pathResolver = pathResolver;
            this.snapshotReaderFactoryPolicy = snapshotReaderFactoryPolicy;
            this.lockPolicy = new MonitorResourceLock();
        }

        public ICommonReader GetCommonSnapshotReader()
        {
            this.TryThrowIfDisposed();
            this.TryInitializeSnapshotReader();

            return this.snapshotReader.GetCommonSnapshotReader();
        }

        public ISiteCollectionReader GetSiteCollectionSnapshotReader(int id)
        {
            this.TryThrowIfDisposed();
            this.TryInitializeSnapshotReader();

            return this.snapshotReader.GetSiteCollectionSnapshotReader(id);
        }

        private void ClearSnapshotReaderCache()
        {
            using var resourceLock = new AutoLock(this.lockPolicy);

            // Setting the field to null makes the next Get call build a fresh reader from the
            // archive.
            this.snapshotReader?.Dispose();
            this.snapshotReader = null;
        }

        private void TryInitializeSnapshotReader()
        {
            // Double-checked: the outer test skips the lock once a reader exists, and the inner
            // test stops a thread that waited on the lock from creating a second reader.
            if (this.snapshotReader == null)
            {
                using var resourceLock = new AutoLock(this.lockPolicy);

                if (this.snapshotReader == null)
                {
                    this.snapshotReader = this.CreateSnapshotReader();
                }
            }
        }

        private ISnapshotReader CreateSnapshotReader()
        {
            var commonPath = this.pathResolver.GetCommonPath();

            // This new lock is held while the archive is opened and is then handed to the factory,
            // so the created reader receives it.
            var lockPolicy = this.CreateFileLock();

            // The archive is disposed when this method returns, because it is only needed to read
            // the version.
            using var zipArchiveFile = this.OpenZipArchiveFile(lockPolicy);

            var version = this.GetCorrespondingZipArchiveFileVersion(zipArchiveFile, commonPath.Version);

            var snapshotReader = this.snapshotReaderFactoryPolicy.Create(version, this.snapshotDirectoryPath, this.pathResolver, lockPolicy);

            return snapshotReader;
        }

        private Version GetCorrespondingZipArchiveFileVersion(ZipArchiveFile2 zipArchiveFile, string commonPathVersionFile)
        {
            var commonVersionStream = this.SafelyGetInputStreamDecorated(zipArchiveFile, commonPathVersionFile);

            var resultVersion = this.GetVersionWithSafeNullTest(commonVersionStream);

            // A missing version entry arrives here as an empty stream with no records, which gives
            // null.
            if (resultVersion == null)
            {
                throw new VersionNotFoundException("Cannot find correct archive with version info for snapshot " + this.snapshotDirectoryPath + ".");
            }

            return resultVersion;
        }

        private Version GetVersionWithSafeNullTest(Stream stream)
        {
            static TextReader CreateTextReader(Stream s) => new StreamReader(s);

            var versionStreamReader = new CsvFileReader<Version>(
                CsvConverter.ToVersion,
                new CreationPolicyAdapter<TextReader>(() => CreateTextReader(stream)));

            // Only the first CSV record is read; any further records are ignored, and an empty
            // stream gives null.
            return versionStreamReader.MoveNext() ? versionStreamReader.Current : null;
        }

        private Stream SafelyGetInputStreamDecorated(ZipArchiveFile2 zipArchiveFile, string path)
        {
            // A null stream from the archive becomes an empty stream, so that case ends in the
            // VersionNotFoundException above.
            var version = zipArchiveFile.GetInputStream(path) ?? new StreamEmpty();

            // Errors raised by the stream go through AddMessageToException, which adds the archive
            // path to the message.
            return new StreamExceptionDecorator(version, this.AddMessageToException);
        }

        private ZipArchiveFile2 OpenZipArchiveFile(ILockPolicy resourceLock)
        {
            ZipArchiveFile2 zipArchiveFile2 = null;

            using (var archiveLock = new AutoLock(resourceLock))
            {
                zipArchiveFile2 = new ZipArchiveFile2(this.snapshotDirectoryPath);
            }

            return zipArchiveFile2;
        }

        private ILockPolicy CreateFileLock()
        {
            return new MonitorResourceLock();
        }

        private void TryThrowIfDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(null);
            }
        }

        private Exception AddMessageToException(Exception exception)
        {
            var newExceptionMessage =
                "Input stream for archive (" + this.snapshotDirectoryPath + ") is invalid with inner message: " + exception.Message;

            return new InvalidOperationException(newExceptionMessage, exception);
        }
    }
}
