/*
 * Configures the audit archive writer proxy for retries with exponential backoff. It installs
 * RetryDelay as the proxy's TimeoutGetter, so a failed put is retried only when the exception is
 * an Hrx carrying one specific error code, and only up to retryCount times. Bulk container
 * creation, single writes and bulk uploads all go through that same proxy.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.UAVR.Common.TraceService;

namespace Ellavan.UAVR.AuditArchive
{
    public class RetryBusyUploader
    {
        private readonly int retryCount;
        private readonly int retryDelayMilliseconds;
        private readonly int retryDelayMultiplier;
        private readonly TimeoutWriterProxy auditCoreWriter;

        public RetryBusyUploader(int retryCount, int retryDelayMilliseconds, int retryDelayMultiplier)
        {
            this.retryCount = retryCount;
            this.retryDelayMilliseconds = retryDelayMilliseconds;
            this.retryDelayMultiplier = retryDelayMultiplier;
            auditCoreWriter = TimeoutWriterProxy.GetAuditCoreWriter();
            auditCoreWriter.TimeoutGetter = RetryDelay;
        }

        public IACNode MakeRecordsBulkContainer()
        {
            return ((IAuditArchiveBulkContainerFactory)auditCoreWriter).MakeRecordsBulkContainer();
        }

        public IAuditArchiveWriter GetAuditArchiveWriter()
        {
            return auditCoreWriter;
        }

        public void UploadActivityRecordsBatch(IACNode containerNode)
        {
            auditCoreWriter.PutRecordsBulk(containerNode);
        }

        /// <summary>
        /// True only for an Hrx whose ErrorCode equals this exact value; any other exception stops
        /// the retry loop.
        /// </summary>
        private static bool IsBusyHrx(Exception ex)
        {
            var hrx = ex as Hrx;
            if (hrx == null)
            {
                return false;
            }

            return hrx.ErrorCode == -2147219709;
        }

        private int RetryDelay(int retryIndex, Exception e)
        {
            if (!IsBusyHrx(e))
            {
                return -1;
            }
            return RetryDelay(retryIndex);
        }

        /// <summary>
        /// With a 500 ms delay, multiplier 2 and retryCount 3, failures 1, 2 and 3 wait 500, 1000
        /// and 2000 ms, and failure 4 returns -1 so the proxy rethrows. An index of 0 or less gives
        /// no wait.
        /// </summary>
        private int RetryDelay(int retryIndex)
        {
            if (retryIndex <= 0)
            {
                return 0;
            }

            if (retryIndex > retryCount)
            {
                return -1;
            }

            return (int)(retryDelayMilliseconds * Math.Pow(retryDelayMultiplier, retryIndex - 1));
        }
    }
}
