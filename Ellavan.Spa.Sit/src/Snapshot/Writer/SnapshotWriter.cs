/*
 * Creates a snapshot's layout on disk through an IPathResolver: a common folder holding a version
 * file, and one folder per site collection. A DoubleLockInitializer wraps InitializationRoutine,
 * and each public method calls it before doing its own work. As a result, the common folder and
 * version file are set up before any writer is returned, and also before Dispose marks the object
 * finished. Writers are handed out as new CommonWriter or SiteCollectionWriter objects for the
 * resolved paths.
 */
using System;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Initializer;
using System.IO;
using Ellavan.Spa.Sit.Snapshot.FileSystemReader;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    internal class SnapshotWriter : ISnapshotWriter
    {
        private readonly IInitializer initializer;
        private readonly IPathResolver pathResolver;
        private bool isDisposed;

        /// <summary>
        /// The private constructor runs first through this(), so initializer is already set before
        /// pathResolver is checked.
        /// </summary>
        public SnapshotWriter(IPathResolver pathResolver)
            : this()
        {
            if (null == pathResolver)
                throw new ArgumentException("pathResolver");

            this.pathResolver = pathResolver;
        }

        private SnapshotWriter()
        {
            this.initializer = new DoubleLockInitializer(InitializationRoutine);
        }

        public ICommonWriter GetCommonSnapshotWriter()
        {
            ThrowDisposedException();

            ThrowInitializeException();

            return new CommonWriter(pathResolver.GetCommonPath());
        }

        public ISiteCollectionWriter GetSiteCollectionSnapshotWriter(int siteCollectionId)
        {
            ThrowDisposedException();

            ThrowInitializeException();

            // The folder is created before the writer is built, and creation throws if the folder
            // already exists. Asking twice for id 7 makes the second call throw
            // InvalidOperationException.
            CreateSiteCollectionFolder(siteCollectionId);

            return new SiteCollectionWriter(pathResolver.GetSiteCollectionPath(siteCollectionId));
        }

        public void Dispose()
        {
            if (this.isDisposed)
                return;

            // Running the initializer here means that a writer which never handed out anything
            // still leaves a common folder and a version file on disk. The archive decorator reads
            // that file right after calling Dispose.
            ThrowInitializeException();

            this.isDisposed = true;
        }

        private void ThrowDisposedException()
        {
            if (this.isDisposed)
                throw new ObjectDisposedException(null);
        }

        private void ThrowInitializeException()
        {
            this.initializer.Initialize();
        }

        /// <summary>
        /// The folder comes first because the version file is written inside the common path.
        /// </summary>
        private void InitializationRoutine()
        {
            CreateCommonFolder();
            CreateVersionFile();
        }

        private void CreateVersionFile()
        {
            using (var writeVersionConsumer = Helper.GetDisposableConsumer<Version>(pathResolver.GetCommonPath().Version, CsvConverter.ToCsv))
            {
                writeVersionConsumer.Put(SnapshotInfo.Version);
            }
        }

        private void CreateCommonFolder()
        {
            string commonFolder = pathResolver.GetCommonFolder();
            // Refusing an existing folder stops a new snapshot from writing into an older one.
            if (Directory.Exists(commonFolder))
                throw new InvalidOperationException("Snapshot '" + commonFolder + "' already exists.");

            Directory.CreateDirectory(commonFolder);
        }

        private void CreateSiteCollectionFolder(int siteCollectionId)
        {
            string siteCollectionFolder = pathResolver.GetSiteCollectionFolder(siteCollectionId);
            if (Directory.Exists(siteCollectionFolder))
                throw new InvalidOperationException("Snapshot '" + siteCollectionFolder + "' already exists.");

            Directory.CreateDirectory(siteCollectionFolder);
        }
    }
}
