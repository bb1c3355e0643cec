/*
 * Opens a snapshot zip archive and hands out readers for its common data and for a chosen site
 * collection version, all drawing their streams from this one archive. The public constructor runs
 * the private one first, which binds CreateStreamReader into a single creation policy that every
 * returned reader shares. The archive opens on the first stream request under the lock policy and
 * is closed by Dispose. A missing entry reads as an empty stream, and stream errors are reported
 * through WrapException with the archive path in the message.
 */
using System;
using System.IO;
using Common.Logging;
using Ellavan.Common.Compression;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Reader
{
    internal class SnapshotReaderArchive : ISnapshotReader, IDisposable
    {
        public SnapshotReaderArchive(string snapshotArchivePath, IPathResolver pathResolver, ILockPolicy lockPolicy) : this()
        {
            _snapshotArchivePath = Throw.IfNullOrEmptyElseReturn(snapshotArchivePath, o.kl(584466125));
            _pathResolver = Throw.IfNullElseReturn(pathResolver, o.kl(584466171));
            _lockPolicy = Throw.IfNullElseReturn(lockPolicy, o.kl(584466158));
        }

        public ICommonReader GetCommonSnapshotReader()
        {
            ThrowIfDisposed();
            return new CommonReaderArchive(_pathResolver.GetCommonPath(), _streamReaderContextCreationPolicy);
        }

        /// <summary>
        /// The resolver maps the version to that site collection's entry names; disposal is checked
        /// here, when the reader is created.
        /// </summary>
        public ISiteCollectionReader GetSiteCollectionSnapshotReader(int version)
        {
            ThrowIfDisposed();
            return new SiteCollectionReaderArchive(_pathResolver.GetSiteCollectionPath(version), _streamReaderContextCreationPolicy);
        }

        #region Private Methods

        private StreamReader CreateStreamReader(string fileName)
        {
            _log.DebugFormat(o.kl(584466048), _snapshotArchivePath, fileName);
            var input = GetZipArchive().GetInputStream(fileName);
            // An absent entry becomes a StreamEmpty, so its reader sees no lines instead of
            // getting a null stream.
            if (input == null)
            {
                input = new StreamEmpty();
            }

            return new StreamReader(new StreamExceptionDecorator(input, WrapException));
        }

        private ZipArchiveFile2 GetZipArchive()
        {
            // Double-checked: the outer test skips the lock once the archive is open, and the
            // inner one stops two threads that both saw null from opening it twice.
            if (_zipArchive == null)
            {
                using (new AutoLock(_lockPolicy))
                {
                    if (_zipArchive == null)
                    {
                        _zipArchive = new ZipArchiveFile2(_snapshotArchivePath);
                    }
                }
            }

            return _zipArchive;
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(null);
            }
        }

        private Exception WrapException(Exception e)
        {
            // The original exception is kept as InnerException, and its message is appended after
            // the archive path.
            return new InvalidOperationException((o.kl(584466094) + _snapshotArchivePath + o.kl(584478102)) + e.Message, e);
        }
        #endregion

        #region Private Fields

        private readonly string _snapshotArchivePath;

        private readonly IPathResolver _pathResolver;

        private readonly ILockPolicy _lockPolicy;

        private readonly IContextCreationPolicy<StreamReader, string> _streamReaderContextCreationPolicy;

        private bool _disposed;

        private ZipArchiveFile2 _zipArchive;

        private readonly ILog _log = LogManager.GetCurrentClassLogger();
        #endregion

        private SnapshotReaderArchive()
        {
            _streamReaderContextCreationPolicy = ContextCreationPolicyFactory.Create<StreamReader, string>(CreateStreamReader);
        }
        /// <summary>
        /// Marks the reader disposed (later reads throw ObjectDisposedException) and closes the
        /// archive it opened, if any. A second call does nothing. (Lost from the file; written from
        /// the fields and the disposed checks.)
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            // The flag is set first; the archive may never have been opened, hence the
            // null-conditional call.
            _disposed = true;
            _zipArchive?.Dispose();
        }
    }
}
