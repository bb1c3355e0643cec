/*
 * Adds archiving to a common writer. For tenant and snapshot info, the inner writer writes the
 * data first, then the file is copied into the shared zip stream under the shared lock, passing
 * the version along. Consumers can be wrapped through Helper.DecorateArchive with the same stream,
 * lock and version.
 */
using System;
using Ellavan.Common.Compression;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    partial class TeamsCommonWriterArchive : ICommonWriter
    {
        private readonly ICommonWriter writerSource;
        private readonly TeamCommonPath dataPath;
        private readonly ZipArchiveStream zipArchiveStreamUpdate;
        private readonly ILockPolicy zipLock;
        private readonly string version;

        public TeamsCommonWriterArchive(ICommonWriter writerSource, TeamCommonPath dataPath, ZipArchiveStream zipArchiveStream, ILockPolicy zipLock, string version)
        {
            this.writerSource = Throw.IfNullElseReturn(writerSource, nameof(writerSource));
            this.dataPath = Throw.IfNullElseReturn(dataPath, nameof(dataPath));
            // Stored as zipArchiveStreamUpdate; the same stream serves both file copies and
            // decorated consumers.
            this.zipArchiveStreamUpdate = Throw.IfNullElseReturn(zipArchiveStream, nameof(zipArchiveStream));
            this.zipLock = Throw.IfNullElseReturn(zipLock, nameof(zipLock));
            this.version = Throw.IfNullOrEmptyElseReturn(version, nameof(version));
        }


        public void SetTenant(Tenant tenant)
        {
            // The path given here must be the file that the inner SetTenant writes, or the copy
            // will pick up the wrong file.
            InvokeAndArchiveData(writerSource.SetTenant, tenant, dataPath.Tenant);
        }


        public void SetSnapshotInfo(SnapshotInfo snapInfo)
        {
            InvokeAndArchiveData(writerSource.SetSnapshotInfo, snapInfo, dataPath.SnapshotInfo);
        }

        public void Dispose()
        {
            // The zip stream and lock are not disposed here.
            writerSource.Dispose();
        }

        void InvokeAndArchiveData<T>(Action<T> method, T parameter, string datafile)
        {
            // If method throws, the copy below is skipped, so a failed write sends no file to the
            // archive.
            method(parameter);
            Helper.CopyFileToArchive(datafile, zipArchiveStreamUpdate, zipLock, version);
        }

        IDisposableConsumer<T> DecorateArchiveConsumer<T>(IDisposableConsumer<T> consumer, string csvRelativePath)
        {
            var result = Helper.DecorateArchive(consumer, csvRelativePath, zipArchiveStreamUpdate, zipLock, version);
            return result;
        }
    }
}
