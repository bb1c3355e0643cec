/*
 * Wraps an inner report writer so that every common or team writer it hands out is itself wrapped
 * in an archive writer. All wrappers share the same zip stream, lock policy and entry name prefix.
 * Each wrapper also receives the resolved path for its data, which relates the inner writer's file
 * output to entries in the zip. The version file can be copied into the archive in the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Compression;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    internal partial class TeamsReportWriterArchive : IReportWriter
    {
        public TeamsReportWriterArchive(
            IReportWriter reportWriter,
            ITeamPathResolver teamPathResolver,
            ZipArchiveStream zipArchiveStream,
            ILockPolicy lockPolicy,
            string entryNamePrefix)
        {
            this.reportWriter = Throw.IfNullElseReturn(reportWriter, nameof(reportWriter));
            this.teamPathResolver = Throw.IfNullElseReturn(teamPathResolver, nameof(teamPathResolver));
            this.zipArchiveStream = Throw.IfNullElseReturn(zipArchiveStream, nameof(zipArchiveStream));
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
            // The prefix must be neither null nor empty; either case throws here.
            this.entryNamePrefix = Throw.IfNullOrEmptyElseReturn(entryNamePrefix, nameof(entryNamePrefix));
        }

        public ICommonWriter GetCommonReportWriter()
        {
            throwIfDisposed();
            // The inner writer is asked for its writer first, so its side effects, such as folder
            // creation, happen before the archive wrapper is built.
            return
                new TeamsCommonWriterArchive(
                    reportWriter.GetCommonReportWriter(),
                    teamPathResolver.GetCommonPath(),
                    zipArchiveStream,
                    lockPolicy,
                    entryNamePrefix);
        }

        public ITeamWriter GetTeamReportWriter(int teamId)
        {
            throwIfDisposed();
            return
                new TeamWriterArchive(
                    reportWriter.GetTeamReportWriter(teamId),
                    teamPathResolver.GetTeamPath(teamId),
                    zipArchiveStream,
                    lockPolicy,
                    entryNamePrefix);
        }

        private void throwIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(null);
            }
        }

        private void initVersion()
        {
            // Reads the version file at the common path and streams it into an archive entry
            // opened for that same path under the entry name prefix. The data is copied in chunks
            // of the configured buffer size, and both streams are closed by the using blocks even
            // if the copy fails.
            using (Stream fileStream = Helper.GetFileReadStream(teamPathResolver.GetCommonPath().Version))
            using (Stream archiveStream = Helper.GetArchiveWriteStream(
                teamPathResolver.GetCommonPath().Version,
                zipArchiveStream,
                entryNamePrefix))
            {
                StreamUtils.CopyTo(fileStream, archiveStream, TeamsReportConstants.CopyToArchiveBufferSize);
            }
        }

        private readonly IReportWriter reportWriter;
        private readonly ITeamPathResolver teamPathResolver;
        private readonly ZipArchiveStream zipArchiveStream;
        private readonly ILockPolicy lockPolicy;
        private readonly string entryNamePrefix;
        private bool disposed;
    }
}
