/*
 * Opens a snapshot zip file the first time it is needed. It hands out readers for the common part
 * and for each site collection, and all of them open entries through a single factory bound to
 * OpenReader. The archive is created once under the access-area lock. Each opened entry is wrapped
 * so that stream failures can be turned into InvalidOperationException naming the archive. After
 * Dispose, the two getters throw ObjectDisposedException.
 */
using System;
using System.IO;
using Ellavan.Common.Compression;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Reader
{
    internal partial class SnapshotReaderArchive : ISnapshotReader, IDisposable
    {
        private readonly string _snapshot;
        private readonly IPathResolver _pathResolver;
        private readonly ILockPolicy _accessAreaLock;
        private readonly IContextCreationPolicy<StreamReader, string> _readerCreator;
        /// <summary>
        /// Set only by Dispose and checked by CheckAvailability.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Stays null until the first entry is opened, and is then shared by every reader this
        /// object has handed out.
        /// </summary>
        private ZipArchiveFile2 _zip;

        /// <summary>
        /// Chaining to this() runs the private constructor first, so _readerCreator is already set
        /// when the arguments are checked.
        /// </summary>
        public SnapshotReaderArchive(string snapshot, IPathResolver pathResolver, ILockPolicy accessAreaLock) : this()
        {
            this._snapshot = Throw.IfNullOrEmptyElseReturn(snapshot, nameof(snapshot));
            this._pathResolver = Throw.IfNullElseReturn(pathResolver, nameof(pathResolver));
            this._accessAreaLock = Throw.IfNullElseReturn(accessAreaLock, nameof(accessAreaLock));
        }

        private readonly global::Common.Logging.ILog _logger = global::Common.Logging.LogManager.GetCurrentClassLogger();

        private SnapshotReaderArchive()
        {
            // Binds the factory to this instance's OpenReader, so the readers created by both
            // getters read from the same lazily opened archive.
            this._readerCreator = ContextCreationPolicyFactory.Create<StreamReader, string>(this.OpenReader);
        }
        
        public ICommonReader GetCommonSnapshotReader()
        {
            this.CheckAvailability();

            return new CommonReaderArchive(this._pathResolver.GetCommonPath(), this._readerCreator);
        }

        public ISiteCollectionReader GetSiteCollectionSnapshotReader(int siteCollection)
        {
            this.CheckAvailability();

            return new SiteCollectionReaderArchive(this._pathResolver.GetSiteCollectionPath(siteCollection), this._readerCreator);
        }

        /// <summary>
        /// Context creation factory-method
        /// </summary>
        private StreamReader OpenReader(string fullName)
        {
            this._logger.DebugFormat("Open reader for '{0}' for entity '{1}'.", this._snapshot, fullName);

            // A null stream is swapped for an empty one, so the caller reads no data instead of
            // hitting a null reference.
            var input = this.GetZipFile().GetInputStream(fullName);
            if (input == null)
            {
                input = new StreamEmpty();
            }

            // The decorator is given CreateException so that errors raised by the stream can be
            // reported with the archive path and the original exception attached.
            return new StreamReader(new StreamExceptionDecorator(input, this.CreateException));
        }

        private ZipArchiveFile2 GetZipFile()
        {
            // Double-checked locking: the unlocked test avoids taking the lock once the archive is
            // open, and the second test inside the lock stops two threads that race here from both
            // creating a ZipArchiveFile2.
            if (this._zip == null)
            {
                using (new AutoLock(this._accessAreaLock))
                {
                    if (this._zip == null)
                    {
                        this._zip = new ZipArchiveFile2(this._snapshot);
                    }
                }
            }

            return this._zip;
        }

        private void CheckAvailability()
        {
            if (this._isDisposed == true)
            {
                throw new ObjectDisposedException(null);
            }
        }
        
        private Exception CreateException(Exception ex)
        {
            // For example, snapshot "s.zip" and a failure message "bad header" give "Failed to
            // read the archive 's.zip'. Reason: bad header", with the failure kept as the inner
            // exception.
            var text = "Failed to read the archive '" + this._snapshot + "'. Reason: " + ex.Message;
            return new InvalidOperationException(text, ex);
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
            // _zip is null when no entry was ever opened, hence the null-conditional call.
            _zip?.Dispose();
        }
    }
}
