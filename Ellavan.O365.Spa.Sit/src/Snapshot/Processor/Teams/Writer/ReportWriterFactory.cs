/*
 * Assembles the Teams report writer chain for a data folder and a zip archive stream.
 * GetNewArchiveTeamReportWriter resolves paths under dataPath, makes sure that folder exists,
 * opens a zip stream in Create mode and picks a monitor-based lock. It then nests the writers with
 * the folder writer innermost, the archive writer around it, the thread-safe wrapper next and the
 * cache outermost, so callers always reach the cache first.
 */
using System.IO;
using Ellavan.Common.Compression;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    static class ReportWriterFactory
    {
        public static IReportWriter GetNewArchiveTeamReportWriter(string dataPath, string version)
        {
            var dataPathResolver = GetDataPathResolver(dataPath);
            var zipArchiveStream = GetZipArchiveStream(dataPath, version);
            var zipLock = GetZipArchiveLockPolicy();

            // The same path resolver goes to both the inner writer and the archive wrapper, so
            // both work from the same file locations.
            var rw = new TeamsReportWriterArchive(new TeamsReportWriter(dataPathResolver, true), dataPathResolver, zipArchiveStream, zipLock, version);
            var rwCache = new TeamsReportWriterCache(new TeamsReportWriterThreadSafe(rw));
            return rwCache;
        }

        private static ITeamPathResolver GetDataPathResolver(string dataPath)
        {
            var dpr = new TeamPathResolverFolder(dataPath);
            return dpr;
        }

        private static ILockPolicy GetZipArchiveLockPolicy()
        {
            var zipArchiveLock = new MonitorResourceLock();
            return zipArchiveLock;
        }

        private static ZipArchiveStream GetZipArchiveStream(string dataPath, string version)
        {
            CreateDataDirectory(dataPath);
            var zipArchiveStream = new ZipArchiveStream(version, CompressionMode.Create, true);
            return zipArchiveStream;
        }

        /// <summary>
        /// Same as GetZipArchiveStream, but it opens the stream in Update mode instead of Create.
        /// </summary>
        private static ZipArchiveStream GetZipArchiveStreamUpdate(string dataPath, string version)
        {
            CreateDataDirectory(dataPath);
            var zipArchiveStream = new ZipArchiveStream(version, CompressionMode.Update, true);
            return zipArchiveStream;
        }

        /// <summary>
        /// Creates the folder only when it is missing, so repeated calls on an existing path do
        /// nothing.
        /// </summary>
        private static void CreateDataDirectory(string dataPath)
        {
            if (!Directory.Exists(dataPath))
            {
                var dataDir = Directory.CreateDirectory(dataPath);
            }
        }
    }
}
