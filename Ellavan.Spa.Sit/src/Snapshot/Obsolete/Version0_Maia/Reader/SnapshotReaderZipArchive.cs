namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader {

    using System;
    using System.IO;

    using global::Common.Logging;

    using Ellavan.Common.Compression;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Data;
    using Ellavan.Spa.Sit.Snapshot.PathResolver;

    #region Obsolete.Maia_7_92.Reader.SnapshotReaderZipArchive

    /// <summary>
    /// The snapshot reader zip archive.
    /// </summary>
    internal class SnapshotReaderZipArchive : ISnapshotReader {

        #region Constants

        /// <summary>
        /// Every stream this reader opens is logged here at debug level, with the archive and entry
        /// names.
        /// </summary>
        private readonly ILog logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        private readonly string zipArchiveFileName;
        private readonly IPathResolver pathResolver;
        private readonly ILockPolicy lockPolicy;
        private readonly IContextCreationPolicy<Stream, string> streamCreationPolicy;

        /// <summary>
        /// Once this is set, every public call throws ObjectDisposedException, and so does a second
        /// Dispose.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// This may be passed in by the constructor or opened lazily on first stream use. Either
        /// way, Dispose releases it.
        /// </summary>
        private ZipArchiveFile2 zipArchiveFile;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="zipArchiveFileName">
        /// The zip archive file name.
        /// </param>
        /// <param name="pathResolver">
        /// The path resolver.
        /// </param>
        /// <param name="lockPolicy">
        /// The lock policy.
        /// </param>
        public SnapshotReaderZipArchive(string zipArchiveFileName, IPathResolver pathResolver, ILockPolicy lockPolicy)
            : this(zipArchiveFileName, pathResolver, lockPolicy, null) { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="zipArchiveFileName">
        /// The zip archive file name.
        /// </param>
        /// <param name="pathResolver">
        /// The path resolver.
        /// </param>
        /// <param name="lockPolicy">
        /// The lock policy.
        /// </param>
        /// <param name="zipArchiveFile">
        /// The zip archive file.
        /// </param>
        public SnapshotReaderZipArchive(string zipArchiveFileName, IPathResolver pathResolver, ILockPolicy lockPolicy, ZipArchiveFile2 zipArchiveFile)
            : this() {
            // check arguments
            this.zipArchiveFileName = Throw.IfNullOrEmptyElseReturn(zipArchiveFileName, "zipArchiveFileName");
            // The archive name is checked for empty as well as null, but the path resolver and
            // lock policy are checked for null only.
            this.pathResolver = Throw.IfNullElseReturn(pathResolver, "PathResolver");
            // The same lock guards both opening and disposing the archive, so the two cannot
            // overlap.
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, "lockPolicy");

            // save  properties
            this.zipArchiveFile = zipArchiveFile;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        private SnapshotReaderZipArchive() {
            // get stream creation policy
            this.streamCreationPolicy = ContextCreationPolicyFactory.Create<Stream, string>(this.CreateStream);
        }

        #endregion

        #region ISnapshotReader

        /// <summary>
        /// Gets the snapshot reader.
        /// </summary>
        public ICommonSnapshotReader GetCommonSnapshotReader() {
            // check state
            this.VerifyIsNotDisposed();

            // return result
            return new CommonSnapshotReaderZipArchive(this.pathResolver.GetCommonPath(), this.streamCreationPolicy);
        }

        /// <summary>
        /// Gets the snapshot reader.
        /// </summary>
        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId) {
            // check state
            this.VerifyIsNotDisposed();

            // return result
            return new SiteCollectionSnapshotReaderZipArchive(this.pathResolver.GetSiteCollectionPath(siteCollectionId), this.streamCreationPolicy);
        }

        #endregion

        #region Implementation

        #region Methods

        /// <summary>
        /// Creates stream.
        /// </summary>
        /// <param name="fileName">
        /// The file name.
        /// </param>
        /// <returns>
        /// The <see cref="Stream"/>.
        /// </returns>
        private Stream CreateStream(string fileName) {
            // write debug
            this.logger.DebugFormat("Creating stream from zip archive '{0}', file '{1}'.", this.zipArchiveFileName, fileName);

            // create stream
            Stream stream = this.GetZipArchiveFile().GetInputStream(fileName);

            // check stream, if nullreturn empty stream
            if (stream == null)
                stream = new StreamEmpty();

            // return stream
            return new StreamExceptionDecorator(stream, this.OnStreamOperationException);
        }

        /// <summary>
        /// Gets the zip archive file.
        /// </summary>
        /// <returns>
        /// The <see cref="ZipArchiveFile2"/>.
        /// </returns>
        private ZipArchiveFile2 GetZipArchiveFile() {
            // The null check here happens outside the lock. Two threads can both reach
            // CreateZipArchiveFile, and the check inside it only helps if the field has been
            // assigned by then.
            return this.zipArchiveFile ?? (this.zipArchiveFile = this.CreateZipArchiveFile());
        }

        /// <summary>
        /// Creates zip archive file.
        /// </summary>
        /// <returns>
        /// The <see cref="ZipArchiveFile2"/>.
        /// </returns>
        private ZipArchiveFile2 CreateZipArchiveFile() {
            // The re-check under the lock returns an archive that another thread has already
            // stored, rather than opening a second one.
            using (new AutoLock(this.lockPolicy)) {
                return this.zipArchiveFile ?? new ZipArchiveFile2(this.zipArchiveFileName);
            }
        }

        /// <summary>
        /// Disposes zip archive file.
        /// </summary>
        private void DisposeZipArchiveFile() {
            // The disposed flag is checked under the lock, but Dispose sets it only after this
            // method returns.
            using (new AutoLock(this.lockPolicy)) {
                // check state
                if (this.disposed) {
                    // nothing to do
                    return;
                }

                // dispose zip archive
                this.zipArchiveFile?.Dispose();

                // reset archive
                this.zipArchiveFile = null;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose() {
            // check state
            this.VerifyIsNotDisposed();

            // dispose zip archive file
            this.DisposeZipArchiveFile();

            // set gag
            this.disposed = true;
        }

        /// <summary>
        /// Verify is not disposed.
        /// </summary>
        private void VerifyIsNotDisposed() {
            // check for disposed
            if (this.disposed) {
                // an error
                throw new ObjectDisposedException(null);
            }
        }

        /// <summary>
        /// On stream operation exception.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <returns>
        /// The <see cref="Exception"/>.
        /// </returns>
        private Exception OnStreamOperationException(Exception exception) {
            // return exception
            return new InvalidOperationException($"Unable to operate with stream. ZipArchiveFileName: '{this.zipArchiveFileName}'. Exception: '{exception.Message}'", exception);
        }

        #endregion

        #endregion

    }

    #endregion

}
