/*
 * Serves the current snapshot format from a zip archive on disk. It hands out common and
 * per-site-collection readers that share one stream-reader policy. That policy opens the archive
 * lazily on the first stream request and returns a reader over the requested entry. Stream errors
 * are rewrapped with the snapshot location. Disposing blocks the creation of further readers and
 * closes the archive if it was opened.
 */
using System;
using System.IO;
using Ellavan.Common.Compression;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader
{
    internal class SnapshotReaderArchive : ISnapshotReader, IDisposable
    {
        private readonly string snapshotLocation;
        private readonly IPathResolver pathResolver;
        private readonly ILockPolicy lockPolicy;
        private readonly IContextCreationPolicy<StreamReader, string> policyCreationStreamReader;
        private bool isDisposed = false;
        private ZipArchiveFile2 zipArchiveFile;

        /// <summary>
        /// The call to this() runs first, so the policy lambda exists before the fields are
        /// assigned. The lambda reads snapshotLocation only when it is invoked, so it sees the
        /// assigned value.
        /// </summary>
        public SnapshotReaderArchive(string snapshotLocation, IPathResolver pathResolver, ILockPolicy lockPolicy) : this() {

            this.snapshotLocation = Throw.IfNullOrEmptyElseReturn(snapshotLocation, nameof(snapshotLocation));
            this.pathResolver = Throw.IfNullElseReturn(pathResolver, nameof(pathResolver));
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
        }

        readonly global::Common.Logging.ILog log = global::Common.Logging.LogManager.GetCurrentClassLogger();

        private SnapshotReaderArchive() {

            policyCreationStreamReader = ContextCreationPolicyFactory.Create<StreamReader, string>(path => {
                log.DebugFormat("snapshotLocation: {0}" + Environment.NewLine + "path : {1}", snapshotLocation, path);
                // When GetInputStream returns null, an empty stream is used instead, so the
                // readers see no rows rather than a null stream.
                var stream = GetZipArchiveFile().GetInputStream(path) ?? new StreamEmpty();

                return new StreamReader(new StreamExceptionDecorator(stream, ExceptionWrap));
            });
        }

        public ICommonReader GetCommonSnapshotReader() {
            CheckIsDisposed();

            return new CommonReaderArchive(pathResolver.GetCommonPath(), policyCreationStreamReader);
        }

        public ISiteCollectionReader GetSiteCollectionSnapshotReader(int siteCollectionId) {
            CheckIsDisposed();

            return new SiteCollectionReaderArchive(pathResolver.GetSiteCollectionPath(siteCollectionId), policyCreationStreamReader);
        }

        private ZipArchiveFile2 GetZipArchiveFile()
        {
            // The outer check avoids taking the lock once the archive exists. The inner check
            // ensures that two callers who both saw null create only one archive while the lock
            // policy excludes concurrent holders.
            if (zipArchiveFile is null) { 
                using (new AutoLock(lockPolicy))
                {
                    if (zipArchiveFile is null) { 
                        zipArchiveFile = new ZipArchiveFile2(snapshotLocation);
                    }
                }
            }
            return zipArchiveFile;
        }

        private void CheckIsDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(null);
            }
        }

        /// <summary>
        /// Builds an InvalidOperationException whose message carries the snapshot location and the
        /// caught message, and keeps the original exception as the inner exception.
        /// </summary>
        private Exception ExceptionWrap(Exception ex)
        {
            const string mask = "SnapshotReaderArchive.[" + nameof(snapshotLocation) + ": {0}].";
            return new InvalidOperationException($"{mask}{snapshotLocation}Error was caughtech : {ex.Message}", ex);
        }
        /// <summary>
        /// Marks the reader disposed (later reads throw ObjectDisposedException) and closes the
        /// archive it opened, if any. A second call does nothing. (Lost from the file; written from
        /// the fields and the disposed checks.)
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
                return;
            isDisposed = true;
            zipArchiveFile?.Dispose();
        }
    }
}
