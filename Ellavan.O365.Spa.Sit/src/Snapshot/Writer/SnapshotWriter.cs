/*
 * Lays out a snapshot on disk, with folder and file paths taken from an IPathResolver. Both
 * getters and Dispose run the initializer first, and DoInitialize creates the common folder and
 * then writes the version file. GetSiteCollectionSnapshotWriter also creates that site
 * collection's folder before returning a writer for it. When _overwritePolicy is true, an existing
 * folder makes the call throw InvalidOperationException; when it is false, existing folders are
 * reused and no version file is written.
 */
using System;
using System.IO;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Initializer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal class SnapshotWriter : ISnapshotWriter
    {
        /// <summary>
        /// Chains to the private constructor, so _initializer is set before the path resolver is
        /// checked.
        /// </summary>
        public SnapshotWriter(IPathResolver pathResolver, bool overwritePolicy)
            : this()
        {
            if (pathResolver == null)
                throw new ArgumentNullException("pathResolver");

            _pathResolver = pathResolver;
            _overwritePolicy = overwritePolicy;
        }

        private SnapshotWriter()
        {
            // DoInitialize reads _pathResolver and _overwritePolicy, which the public constructor
            // assigns after this line; they must be in place before Initialize is first called,
            // not when the delegate is created.
            _initializer = new DoubleLockInitializer(DoInitialize);
        }

        public ICommonWriter GetCommonSnapshotWriter()
        {
            CheckDisposed();
            Initialize();
            return new CommonWriter(_pathResolver.GetCommonPath());
        }

        public ISiteCollectionWriter GetSiteCollectionSnapshotWriter(Int32 siteCollectionId)
        {
            CheckDisposed();
            Initialize();
            // Runs on every call, so with _overwritePolicy true, asking twice for the same
            // siteCollectionId (for example 7, then 7 again) throws on the second call, because
            // the folder from the first call now exists.
            CreateSiteCollectionFolder(siteCollectionId);
            return new SiteCollectionWriter(_pathResolver.GetSiteCollectionPath(siteCollectionId));
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            // Initializing on Dispose means a writer that was never asked for any writer still
            // leaves the common folder and version file behind.
            Initialize();
            _isDisposed = true;
        }

        private void CheckDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(null);
        }

        private void Initialize()
        {
            _initializer.Initialize();
        }

        private void DoInitialize()
        {
            CreateCommonFolder();
            SaveVersion();
        }

        private void CreateCommonFolder()
        {
            var commonFolder = _pathResolver.GetCommonFolder();

            if (Directory.Exists(commonFolder))
            {
                // True here means that finding an existing folder is an error.
                if (_overwritePolicy)
                    throw new InvalidOperationException("Snapshot folder \"" + commonFolder + "\" already exists.");
            }
            else
            {
                Directory.CreateDirectory(commonFolder);
            }
        }

        private void CreateSiteCollectionFolder(Int32 siteCollectionId)
        {
            var siteCollectionFolder = _pathResolver.GetSiteCollectionFolder(siteCollectionId);

            if (Directory.Exists(siteCollectionFolder))
            {
                if (_overwritePolicy)
                    throw new InvalidOperationException("Site collection snapshot folder \"" + siteCollectionFolder + "\" already exists.");
            }
            else
            {
                Directory.CreateDirectory(siteCollectionFolder);
            }
        }


        /// <summary>
        /// Writes only when _overwritePolicy is true; with it false, the version file is neither
        /// written nor checked.
        /// </summary>
        private void SaveVersion()
        {
            if (_overwritePolicy)
            {
                using (IDisposableConsumer<Version> writer =
                    Helper.GetDisposableConsumer<Version>(_pathResolver.GetCommonPath().Version, CsvConverter.ToCsv))
                {
                    // The using block disposes the consumer right after this single Put, before
                    // any caller can get a writer.
                    writer.Put(SnapshotConstants.Version);
                }
            }
        }

        private readonly IInitializer _initializer;
        private readonly IPathResolver _pathResolver;
        private readonly Boolean _overwritePolicy;

        private Boolean _isDisposed;
    }
}
