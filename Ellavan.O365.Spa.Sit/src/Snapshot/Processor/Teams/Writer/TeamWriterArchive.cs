/*
 * Adds zip-archive handling on top of another team writer. It holds the zip stream, the lock and
 * the version string that Helper.DecorateArchive needs to wrap that writer's consumers, and
 * forwards disposal to the inner writer.
 */
using Ellavan.Common.Compression;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Team;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    partial class TeamWriterArchive : ITeamWriter
    {
        private readonly ITeamWriter writerSource;
        private readonly TeamPath teamPath;
        private readonly ZipArchiveStream zipArchiveStreamRw;
        private readonly ILockPolicy zipLock;
        private readonly string version;

        public TeamWriterArchive(ITeamWriter writerSource, TeamPath teamPath, ZipArchiveStream zipArchiveStreamRw, ILockPolicy zipLock, string version)
        {
            this.writerSource = Throw.IfNullElseReturn(writerSource, nameof(writerSource));
            this.teamPath = Throw.IfNullElseReturn(teamPath, nameof(teamPath));
            this.zipArchiveStreamRw = Throw.IfNullElseReturn(zipArchiveStreamRw, nameof(zipArchiveStreamRw));
            this.zipLock = Throw.IfNullElseReturn(zipLock, nameof(zipLock));
            // Unlike the other arguments, the version is rejected when empty as well as when null.
            this.version = Throw.IfNullOrEmptyElseReturn(version, nameof(version));
        }

        /// <summary>
        /// Disposes only the inner writer; the zip stream and lock are not disposed here.
        /// </summary>
        public void Dispose()
        {
            writerSource.Dispose();
        }


        /// <summary>
        /// Passes the consumer and its CSV path relative to the archive to Helper.DecorateArchive,
        /// together with this writer's stream, lock and version.
        /// </summary>
        IDisposableConsumer<T> DecorateArchiveConsumer<T>(IDisposableConsumer<T> consumer, string csvRelativePath)
        {
            var result = Helper.DecorateArchive(consumer, csvRelativePath, zipArchiveStreamRw, zipLock, version);
            return result;
        }
    }
}
