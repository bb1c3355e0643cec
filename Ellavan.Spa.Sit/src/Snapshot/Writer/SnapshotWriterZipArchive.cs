/*
 * Writes a snapshot into a single zip archive. Each common or site collection writer gets its path
 * from the path resolver and opens archive members through one shared creation policy. The archive
 * is opened lazily when the first member stream is requested, and each later member adds an entry
 * to that same archive stream. Dispose closes the archive under the lock policy and then marks the
 * writer disposed, after which both Get methods throw ObjectDisposedException.
 */
using System;
using System.IO;

using Common.Logging;

using Ellavan.Common.Compression;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    /// <summary>
    /// Provides snapshot writer with zip file as target.
    /// </summary>
    internal class SnapshotWriterZipArchive : ISnapshotWriter
    {
        private readonly string _zipFilePath;
        private readonly IPathResolver _pathResolver;
        private readonly ILockPolicy _lockPolicy;
        /// <summary>
        /// The policy calls back into CreateMemberStream, so every writer created here writes into
        /// the one archive stream.
        /// </summary>
        private readonly IContextCreationPolicy<Stream, string> _policy;
        /// <summary>
        /// Null until the first member is requested, and null again after the archive is closed.
        /// </summary>
        private ZipArchiveStream _memberStream;
        private bool _isDisposed;
        private readonly ILog _log = LogManager.GetCurrentClassLogger();
        public SnapshotWriterZipArchive(string zipFilePath, IPathResolver pathResolver, ILockPolicy lockPolicy) : this()
        {
            _zipFilePath = Ellavan.Common.Sit.Throw.IfNullOrEmptyElseReturn(zipFilePath, $"{nameof(zipFilePath)}");
            _pathResolver = Ellavan.Common.Sit.Throw.IfNullElseReturn(pathResolver, $"{nameof(pathResolver)}");
            _lockPolicy = Ellavan.Common.Sit.Throw.IfNullElseReturn(lockPolicy, $"{nameof(lockPolicy)}");
        }

        private SnapshotWriterZipArchive()
        {
            // Built in the private constructor that the public one chains to, so the policy exists
            // before any writer is handed out.
            _policy = ContextCreationPolicyFactory.Create<Stream, string>(this.CreateMemberStream);
        }

        /// <inheritdoc/>
        public ICommonWriter GetCommonSnapshotWriter()
        {
            CheckIfDisposed();
            return new CommonSnapshotWriterZipArchive(_pathResolver.GetCommonPath(), _policy);
        }

        /// <inheritdoc/>
        public ISiteCollectionWriter GetSiteCollectionSnapshotWriter(int siteCollectionId)
        {
            CheckIfDisposed();
            return new SiteCollectionSnapshotWriterZipArchive(_pathResolver.GetSiteCollectionPath(siteCollectionId), _policy);
        }

        private Stream CreateMemberStream(string path)
        {
            OpenArchiveStream();
            // Each requested path adds an entry to the same archive stream rather than opening a
            // separate file.
            _memberStream.PutNextEntry(new ZipArchiveEntry(path, false));
            return new StreamNoCloseDecorator(_memberStream);
        }

        private void OpenArchiveStream()
        {
            if (_memberStream == null)
            {
                _memberStream = new ZipArchiveStream(_zipFilePath, CompressionMode.Compress, true);
            }
        }

        private void CloseArchiveStream()
        {
            // Checking the disposed flag and releasing the stream happen under one lock, so a
            // second Dispose finds the flag set and returns without touching the stream.
            using (var autoLock = new AutoLock(_lockPolicy))
            {
                if (_isDisposed)
                {
                    return;
                }

                _memberStream?.Dispose();
                // After clearing, a later OpenArchiveStream call would create the archive again
                // rather than reuse the disposed stream.
                _memberStream = null;
            }
        }

        /// <summary>
        /// Lost from the file; written from CloseArchiveStream: the archive is closed and the writer
        /// refuses further members.
        /// </summary>
        public void Dispose()
        {
            CloseArchiveStream();
            // Set only after the close, so CheckIfDisposed starts throwing once the archive has
            // been released.
            _isDisposed = true;
        }

        private void CheckIfDisposed()
        {
            if (_isDisposed)
            {
                // Passing null gives the exception no object name.
                throw new ObjectDisposedException(null);
            }
        }
    }
}
