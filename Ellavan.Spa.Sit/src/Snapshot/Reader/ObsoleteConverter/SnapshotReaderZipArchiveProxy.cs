/*
 * Opens a snapshot zip archive only when first needed and passes reads on to a snapshot reader
 * built for the converter version found inside it. On the first call to either reader getter, it
 * resolves the common path, opens the archive at sitPath under a new lock, and reads a version
 * from the archive entry named by the common path's Version property. If no version is read, a
 * default constant is used. The creation policy then builds the inner reader from these values.
 * The proxy field is shared by the getters and Dispose and guarded by resourceLock.
 */
using System;
using System.IO;

using Common.Logging;

using Ellavan.Common.Compression;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Snapshot.CSV;
using Ellavan.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter
{
    class SnapshotReaderZipArchiveProxy : ISnapshotReader, IDisposable
    {
        private readonly ILog logger = LogManager.GetCurrentClassLogger();
        private readonly string sitPath;
        private readonly IPathResolver pathResolver;
        private readonly IContextCreationPolicy<ISnapshotReader, Version, string, IPathResolver, ILockPolicy, ZipArchiveFile2> snapshotReaderCreator;

        /// <summary>
        /// Guards creating and disposing proxy; it is a different lock from the one handed to the
        /// inner reader.
        /// </summary>
        private ILockPolicy resourceLock;

        private ISnapshotReader proxy;
        /// <summary>
        /// Set only by Dispose and checked at the start of each getter.
        /// </summary>
        private bool disposed;

        public SnapshotReaderZipArchiveProxy(
            string sitPath,
            IPathResolver pathResolver,
            IContextCreationPolicy<ISnapshotReader, Version, string, IPathResolver, ILockPolicy, ZipArchiveFile2> snapshotReaderCreator
            )
        {
            this.sitPath = sitPath;
            this.pathResolver = pathResolver;
            this.snapshotReaderCreator = snapshotReaderCreator;

            resourceLock = new MonitorResourceLock();
        }

        public ICommonSnapshotReader GetCommonSnapshotReader()
        {
            this.ThrowIfDispossed();
            this.EnsureProxyCreated();
            return proxy.GetCommonSnapshotReader();
        }

        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteId)
        {
            this.ThrowIfDispossed();
            this.EnsureProxyCreated();
            return proxy.GetSiteCollectionSnapshotReader(siteId);
        }

        /// <summary>
        /// An explicit interface implementation, so callers need an IDisposable reference or a
        /// using block. Calling it again is harmless because proxy is cleared.
        /// </summary>
        void IDisposable.Dispose()
        {
            using (new AutoLock(resourceLock))
            {
                proxy?.Dispose();
                proxy = null;
                disposed = true;
            }
        }

        /// <summary>
        /// The outer check skips the lock once the proxy exists. The inner check stops a second
        /// thread from creating another reader after waiting on the lock.
        /// </summary>
        private void EnsureProxyCreated()
        {
            if (proxy == null)
            {
                using (new AutoLock(resourceLock))
                {
                    if (proxy == null)
                    {
                        proxy = this.CreateProxy();
                    }
                }
            }
        }

        /// <summary>
        /// The same lockPolicy is used to open the archive and is handed to the created reader, so
        /// both share that one lock.
        /// </summary>
        private ISnapshotReader CreateProxy()
        {
            CommonPath common = this.pathResolver.GetCommonPath();
            ILockPolicy lockPolicy = this.CreateLockPolicy();
            ZipArchiveFile2 zipArchiveFile = this.OpenZipFile(this.sitPath, lockPolicy);
            Version sonversion = this.GetObsoleteConverterVersion(zipArchiveFile, common.Version); //поиск версии или по умолчанию
            return snapshotReaderCreator.Create(sonversion, this.sitPath, this.pathResolver, lockPolicy, zipArchiveFile);
        }

        private Version GetObsoleteConverterVersion(ZipArchiveFile2 zipArchiveFile, string commonFile)
        {
            var version = this.GetVersion(this.GetStreamFile(zipArchiveFile, commonFile));
            if (version == null)
            {
                version = ObsoleteSnapshotConvertingConstants.Common.Version;
            }

            return version;
        }

        private Version GetVersion(Stream streamFile)
        {
            CsvFileReader<Version> csvFileReader = new CsvFileReader<Version>(CsvConverter.ToVersion,
                new CreationPolicyAdapter<TextReader>(() => new StreamReader(streamFile)));

            // Only the first CSV record is read. An empty stream gives null, which the caller
            // replaces with the default version.
            return csvFileReader.MoveNext() ? csvFileReader.Current : null;
        }

        private Stream GetStreamFile(ZipArchiveFile2 zipArchiveFile, string path)
        {
            // A missing entry becomes an empty stream, which leads to the default version rather
            // than an error. Stream exceptions are passed through ThrowInvalidOperationException.
            Stream source = zipArchiveFile.GetInputStream(path) ?? new StreamEmpty();
            return new StreamExceptionDecorator(source, this.ThrowInvalidOperationException);
        }

        private ZipArchiveFile2 OpenZipFile(string path, ILockPolicy lockPolicy)
        {
            ZipArchiveFile2 zipArchiveFile = null;
            using (new AutoLock(lockPolicy))
            {
                zipArchiveFile = new ZipArchiveFile2(this.sitPath);
            }
            return zipArchiveFile;
        }

        private ILockPolicy CreateLockPolicy()
        {
            return new MonitorResourceLock();
        }

        private void ThrowIfDispossed()
        {
            // No object name is given to the exception.
            if (this.disposed)
                throw new ObjectDisposedException(null);
        }

        private Exception ThrowInvalidOperationException(Exception ex)
        {
            // Returns the exception rather than throwing it. The decorator uses it, adding the
            // archive path and keeping the original as the inner exception.
            return new InvalidOperationException("Exception while working with file '" + this.sitPath + "': " + ex.Message, ex);
        }
    }
}
