/*
 * Reads a snapshot stored as one zip archive and hands out readers for its common part and for
 * each site collection. The public constructor checks its arguments after chaining to the private
 * one, which builds a context factory around CreateContext. Every reader returned shares that
 * factory. Each file request opens the named entry from an archive that is opened once, on first
 * use, under the lock policy. The entry is wrapped so that stream failures surface as
 * InvalidOperationException naming the snapshot file.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Reader
{
    using System;
    using System.IO;
    using global::Common.Logging;
    using Ellavan.Common.Compression;
    using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Data;
    
    internal partial class SnapshotReaderArchive : ISnapshotReader, IDisposable
    {
        private readonly ILog _log = LogManager.GetCurrentClassLogger();
        private readonly string                                                              _snapshotFile;
        private readonly IPathResolver                                                       _pathResolver;
        private readonly ILockPolicy                                                         _lock;
        /// <summary>
        /// Built by the private constructor and passed to every reader this object creates, so all
        /// of their file opens go through CreateContext and the same archive.
        /// </summary>
        private readonly IContextCreationPolicy<StreamReader, string>                        _contextFactory;        
                       
        private bool              _isDisposed;
        /// <summary>
        /// Stays null until a reader first asks for a file; GetArchive opens it and Dispose closes
        /// it.
        /// </summary>
        private ZipArchiveFile2   _archiveFile;

        /// <exception cref="ArgumentNullException">ArgumentNullException.</exception>
        /// <exception cref="ArgumentException">ArgumentException.</exception>
        public SnapshotReaderArchive(string snapshotFile, IPathResolver pathResolver, ILockPolicy @lock) : this()
        {
            // The chained private constructor has already run, so the context factory exists even
            // when one of these checks throws.
            _snapshotFile       = Throw.IfNullOrEmptyElseReturn(snapshotFile,  nameof(snapshotFile));
            _pathResolver       = Throw.IfNullElseReturn(pathResolver,         nameof(pathResolver));
            _lock               = Throw.IfNullElseReturn(@lock,                nameof(@lock));
        }

        private SnapshotReaderArchive()
        {
            // Binding CreateContext here makes the factory call back into this instance for each
            // file name, which is how readers reach the lazily opened archive.
            _contextFactory = ContextCreationPolicyFactory.Create<StreamReader, string>(CreateContext);
        }

        public ICommonReader GetCommonSnapshotReader()
        {
            // Only this object's disposed flag is checked; readers handed out earlier are not
            // tracked and still hold the shared factory.
            ThrowIfDisposed();

            // Only the path is resolved here; nothing is read from the archive until the returned
            // reader asks the factory for a file.
            return new CommonReaderArchive(_pathResolver.GetCommonPath(), _contextFactory);
        }

        public ISiteCollectionReader GetSiteCollectionSnapshotReader(int siteCollectionId)
        {
            ThrowIfDisposed();

            return new SiteCollectionReaderArchive(_pathResolver.GetSiteCollectionPath(siteCollectionId), _contextFactory);
        }

        private StreamReader CreateContext(string fileName)
        {
            _log.DebugFormat("SharedAdministrationAuditing: [{0}]->[{1}]", _snapshotFile, fileName);
            // A null from GetInputStream is replaced by an empty stream, so a reader asking for an
            // absent entry sees no data instead of a null reference.
            var content = GetArchive().GetInputStream(fileName) ?? new StreamEmpty();

            // The decorator routes stream exceptions through CreateException, so read failures
            // carry the snapshot file name and keep the original as inner exception.
            return new StreamReader(new StreamExceptionDecorator(content, CreateException));
        }

        private ZipArchiveFile2 GetArchive()
        {
            // The outer test skips the lock once the archive is open; the inner test stops a
            // second thread that also saw null from opening the archive again.
            if (_archiveFile == null)
            {
                using (var @lock = new AutoLock(_lock))
                {
                    if (_archiveFile == null)
                    {
                        _archiveFile = new ZipArchiveFile2(_snapshotFile);
                    }
                }
            }
            
            return _archiveFile;
        }

        private void ThrowIfDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(null);
            }
        }

        private Exception CreateException(Exception ex)
        {
            return new InvalidOperationException("Error processing snapshot [" + _snapshotFile + ": " + ex.Message, ex);
        }
        /// <summary>
        /// Marks the reader disposed (later reads throw ObjectDisposedException) and closes the
        /// archive it opened, if any. A second call does nothing. (Lost from the file; written from
        /// the fields and the disposed checks.)
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            _archiveFile?.Dispose();
        }
    }
}
