using System;
using System.Collections.Generic;
using Compression = Ellavan.Common.Compression;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter
{
    internal class SnapshotReaderFactory : Common.IContextCreationPolicy<ISnapshotReader, Version,
        string, PathResolver.IPathResolver, Ellavan.Common.Sit.LockPolicy.ILockPolicy, Compression.ZipArchiveFile2>
    {
        private static global::Common.Logging.ILog _log = global::Common.Logging.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// These must stay above _sourceMapping because static initializers run in text order; a
        /// key read before assignment would be null, and Add would throw.
        /// </summary>
        private static readonly Version Version0_0 = new Version(0, 0, 0, 0);
        private static readonly Version Version1_0 = new Version(1, 0, 0, 0);

        /// <summary>
        /// Keys must be distinct, so SnapshotInfo.Version must not equal either older version, or
        /// the initializer throws during type initialization.
        /// </summary>
        private static IDictionary<Version, Func<string, PathResolver.IPathResolver, Ellavan.Common.Sit.LockPolicy.ILockPolicy, Compression.ZipArchiveFile2, ISnapshotReader>> _sourceMapping = new Dictionary<Version, Func<string, PathResolver.IPathResolver, Ellavan.Common.Sit.LockPolicy.ILockPolicy, Compression.ZipArchiveFile2, ISnapshotReader>>()
        {
            {Version0_0, CreateV0 },
            {Version1_0, CreateV1 },
            {SnapshotInfo.Version, Create}
        };

        public ISnapshotReader Create(Version source, string basePath, PathResolver.IPathResolver pathResolver,
            Ellavan.Common.Sit.LockPolicy.ILockPolicy lockPolicy, Compression.ZipArchiveFile2 zipArchive)
        {
            if (_sourceMapping.TryGetValue(source, out Func<string, PathResolver.IPathResolver, Ellavan.Common.Sit.LockPolicy.ILockPolicy, Compression.ZipArchiveFile2, ISnapshotReader> buildFunc))
            {
                _log.Debug("Select reader version " + source);
                return buildFunc(basePath, pathResolver, lockPolicy, zipArchive);
            }
            throw new Common.VersionMismatchException(SnapshotInfo.Version, source,
                string.Format(ResourceProvider.Message.VersionInfo.MismatchMessage, SnapshotInfo.Version, source));
        }

        private static ISnapshotReader Create(string basePath, PathResolver.IPathResolver pathResolver, Ellavan.Common.Sit.LockPolicy.ILockPolicy lockPolicy, Compression.ZipArchiveFile2 zipArchive)
        {
            return new SnapshotReaderZipArchive(basePath, pathResolver, lockPolicy, zipArchive);
        }

        private static ISnapshotReader CreateV1(string basePath, PathResolver.IPathResolver pathResolver, Ellavan.Common.Sit.LockPolicy.ILockPolicy lockPolicy, Compression.ZipArchiveFile2 zipArchive)
        {
            // The adapter gets the Version1_Alcyone reader plus a SnapshotConverter composed of
            // common and site collection converters; CreateV0 repeats this with Version0_Maia
            // types.
            return new Version1_Alcyone.SnapshotReaderConvertingAdapter(
                new Snapshot.Obsolete.Version1_Alcyone.Reader.SnapshotReaderZipArchive(basePath, pathResolver, lockPolicy, zipArchive),
                new Version1_Alcyone.SnapshotConverter(new Version1_Alcyone.CommonSnapshotConverter(), new Version1_Alcyone.SiteCollectionSnapshotConverter()));
        }

        private static ISnapshotReader CreateV0(string basePath, PathResolver.IPathResolver pathResolver, Ellavan.Common.Sit.LockPolicy.ILockPolicy lockPolicy, Compression.ZipArchiveFile2 zipArchive)
        {
            return new Version0_Maia.SnapshotReaderConvertingAdapter(
                new Snapshot.Obsolete.Version0_Maia.Reader.SnapshotReaderZipArchive(basePath, pathResolver, lockPolicy, zipArchive),
                new Version0_Maia.SnapshotConverter(new Version0_Maia.CommonSnapshotConverter(), new Version0_Maia.SiteCollectionSnapshotConverter()));
        }
    }
}
