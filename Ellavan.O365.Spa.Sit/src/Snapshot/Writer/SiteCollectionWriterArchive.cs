/*
 * Decorates another ISiteCollectionWriter so that its output also lands in a zip archive.
 * SetMetrics lets the base writer produce the metrics output first, then copies the file at the
 * metrics path into the shared ZipArchiveStream, using the lock policy and temp directory.
 * CreateConsumerProxy wraps a consumer with the same archive settings through
 * Helper.DecorateArchive. The zip stream, lock policy and temp directory are shared by every copy
 * this instance makes.
 */
using System;
using Ellavan.Common.Compression;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal partial class SiteCollectionWriterArchive : ISiteCollectionWriter, IDisposable
    {
        private readonly ISiteCollectionWriter baseWriter;
        private readonly SiteCollectionPath siteCollectionPath;
        private readonly ZipArchiveStream zipStream;
        private readonly ILockPolicy lockPolicy;
        private readonly string tempDir;

        public SiteCollectionWriterArchive(ISiteCollectionWriter baseWriter, SiteCollectionPath siteCollectionPath,
            ZipArchiveStream zipStreamPath, ILockPolicy lockPolicy, string tempDir)
        {
            this.baseWriter = Throw.IfNullElseReturn(baseWriter, nameof(baseWriter));
            this.siteCollectionPath = Throw.IfNullElseReturn(siteCollectionPath, nameof(siteCollectionPath));
            this.zipStream = Throw.IfNullElseReturn(zipStreamPath, nameof(zipStreamPath));
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
            // An empty temp directory is rejected here as well as null.
            this.tempDir = Throw.IfNullOrEmptyElseReturn(tempDir, nameof(tempDir));
        }

        public void SetMetrics(SiteCollectionMetrics metrics)
        {
            Execute(this.baseWriter.SetMetrics, metrics, this.siteCollectionPath.Metrics);
        }

        public void Dispose()
        {
            // Only the base writer is disposed; the zip stream is not disposed here and stays with
            // whoever supplied it.
            this.baseWriter.Dispose();
        }

        private void Execute<T>(Action<T> action, T arg, string path)
        {
            // The action must finish first, because the base SetMetrics disposes its consumer
            // before returning, and only then is the file at path ready to be copied.
            action(arg);
            Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.CopyFileToArchive(path, this.zipStream, this.lockPolicy, this.tempDir);
        }
        
        private IDisposableConsumer<T> CreateConsumerProxy<T>(IDisposableConsumer<T> consumer, string path)
        {
            return Ellavan.Spa.Common.Sit.Snapshot.Writer.Helper.DecorateArchive(consumer, path, this.zipStream, this.lockPolicy, this.tempDir);
        }
    }
}
