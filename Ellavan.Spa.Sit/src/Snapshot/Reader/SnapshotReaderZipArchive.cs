/*
 * Reads snapshot data out of a zip archive by handing out common and per-site-collection readers
 * that share one context-creation policy. That policy opens an archive entry by path as a
 * StreamReader and substitutes an empty stream when the entry is absent. It wraps the entry stream
 * so that exceptions pass through _ExceptionDecorator, which adds the archive path. The archive is
 * either supplied or opened lazily from the path on first read, under the lock policy. Dispose
 * closes it and flags the reader, so later reader requests throw ObjectDisposedException.
 */
using System;
using System.IO;
using Common.Logging;
using Ellavan.Common.Compression;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Sit.Snapshot.Writer;


namespace Ellavan.Spa.Sit.Snapshot.Reader
{
    internal class SnapshotReaderZipArchive : ISnapshotReader
    {

        #region Constructors

        public SnapshotReaderZipArchive(string aZipArchivePath,
                                        IPathResolver aPathResolver,
                                        ILockPolicy aLockPolicy,
                                        ZipArchiveFile2 aZipArchiveFile) : this()
        {
            _ZipArchivePath = Throw.IfNullOrEmptyElseReturn(aZipArchivePath, nameof(aZipArchivePath));
            _PathResolver = Throw.IfNullElseReturn(aPathResolver, nameof(aPathResolver));
            _Lock = Throw.IfNullElseReturn(aLockPolicy, nameof(aLockPolicy));
            // May be null, in which case the archive is opened from _ZipArchivePath on the first
            // entry read.
            _ZipArchiveFile = aZipArchiveFile;
        }

        private SnapshotReaderZipArchive()
        {
            // The lambda runs whenever a reader asks for a context, not here, so the fields
            // assigned afterwards in the public constructor are already set when it executes.
            _ContextCreationPolicy = ContextCreationPolicyFactory.Create<StreamReader, string>(aPath =>
                                        {
                                            _Log.DebugFormat("<===ZipArchive({0})=>GetContext({1})", _ZipArchivePath, aPath);
                                            var wStream = _GetZipArchive().GetInputStream(aPath);
                                            // A missing entry reads as empty rather than producing
                                            // a null reader.
                                            if (wStream is null)
                                                wStream = new StreamEmpty();
                                            return new StreamReader(new StreamExceptionDecorator(wStream, _ExceptionDecorator));
                                        });
        }

        #endregion

        #region ISnapshotReader

        public ICommonSnapshotReader GetCommonSnapshotReader()
        {
            _CheckAndThrowIfObjectDisposed();
            // The path resolver decides where common data lives inside the archive.
            return new CommonSnapshotReaderZipArchive(_PathResolver.GetCommonPath(), _ContextCreationPolicy);
        }

        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int aSiteCollectionIndex)
        {
            _CheckAndThrowIfObjectDisposed();
            // Each site-collection reader is scoped to its resolved path but reads through the
            // same policy, and so the same archive instance.
            return new SiteCollectionSnapshotReaderZipArchive(_PathResolver.GetSiteCollectionPath(aSiteCollectionIndex), _ContextCreationPolicy);
        }

        #endregion

        #region Private

        private ZipArchiveFile2 _GetZipArchive()
        {
            // Returns the cached archive, creating and caching it when none exists yet.
            return _ZipArchiveFile ?? (_ZipArchiveFile = _CreateNewZipArchiveFile());
        }

        private ZipArchiveFile2 _CreateNewZipArchiveFile()
        {
            // Rechecks under the lock so that an archive cached in the meantime is returned
            // instead of a second one being opened.
            using (new AutoLock(_Lock))
                return _ZipArchiveFile ?? new ZipArchiveFile2(_ZipArchivePath);
        }

        private void _CloseArchive()
        {
            // After disposal, a repeated close does nothing; otherwise the archive is disposed and
            // the field cleared.
            using (new AutoLock(_Lock))
                if (_Disposed) return;
                else
                {
                    _ZipArchiveFile?.Dispose();
                    _ZipArchiveFile = null;
                }
        }

        /// <summary>
        /// Lost from the file; written from _CloseArchive: the archive is closed and the reader
        /// refuses further reads.
        /// </summary>
        public void Dispose()
        {
            _CloseArchive();
            // The flag is set after closing, so the first _CloseArchive call still sees it false
            // and actually closes the archive.
            _Disposed = true;
        }

        private void _CheckAndThrowIfObjectDisposed()
        {
            if (_Disposed)
                throw new ObjectDisposedException(null);
        }

        private Exception _ExceptionDecorator(Exception aException)
        {
            // For archive path C:\s.zip and inner message "bad", the message becomes "Unable to
            // read from C:\s.zip\bad", with the original exception kept as inner.
            return new InvalidOperationException("Unable to read from " + _ZipArchivePath + "\\" + aException.Message, aException);
        }

        #endregion

        private readonly ILog _Log = LogManager.GetCurrentClassLogger();
        private readonly string _ZipArchivePath;
        private readonly IPathResolver _PathResolver;
        private readonly ILockPolicy _Lock;
        private readonly IContextCreationPolicy<System.IO.StreamReader, string> _ContextCreationPolicy;
        private bool _Disposed;
        private ZipArchiveFile2 _ZipArchiveFile;

    }

}
