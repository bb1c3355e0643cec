/*
 * Decorates a common writer for use from several threads: each setter runs under its own lock,
 * disposal runs at most once, and consumers can be wrapped in a thread-safe decorator. Tenant and
 * snapshot info calls use separate lock objects, so one setter never waits on the other, while
 * concurrent calls of the same setter are serialized.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    internal partial class TeamsCommonWriterThreadSafe : ICommonWriter
    {
        public TeamsCommonWriterThreadSafe(ICommonWriter commonWriter)
        {
            this.commonWriter = Throw.IfNullElseReturn(commonWriter, nameof(commonWriter));
            syncSnapshotInfo = new object();
            syncTenant = new object();
            syncDispose = new object();
        }

        public void SetTenant(Tenant tenant)
        {
            lock (syncTenant)
            {
                commonWriter.SetTenant(tenant);
            }
        }

        public void SetSnapshotInfo(SnapshotInfo snapshotInfo)
        {
            lock (syncSnapshotInfo)
            {
                commonWriter.SetSnapshotInfo(snapshotInfo);
            }
        }

        public void Dispose()
        {
            // The unlocked check is a fast path for repeat calls; the check is repeated under the
            // lock because another thread may have finished disposal in between.
            if (disposed)
            {
                return;
            }

            lock (syncDispose)
            {
                if (disposed)
                {
                    return;
                }

                commonWriter.Dispose();
                // This is set only after the inner Dispose returns, so if that call throws, the
                // writer stays undisposed and a later Dispose tries again.
                disposed = true;
            }
        }

        /// <summary>
        /// Each call builds a new decorator around the given consumer; wrappers are not cached or
        /// shared.
        /// </summary>
        private IDisposableConsumer<T> GetDisposableConsumer<T>(IDisposableConsumer<T> consumer) =>
            new DisposableConsumerThreadSafeDecorator<T>(consumer);

        private readonly ICommonWriter commonWriter;
        private readonly object syncSnapshotInfo;
        private readonly object syncTenant;
        private readonly object syncDispose;
        private bool disposed;
    }
}
