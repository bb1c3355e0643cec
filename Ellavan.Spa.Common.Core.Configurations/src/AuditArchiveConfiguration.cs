/*
 * Holds four integer audit archive settings, a bulk node count and a copy retry count, delay and
 * delay multiplier, each set to zero on construction.
 */
namespace Ellavan.Spa.Common.Core.Configurations.Interfaces
{
    public class AuditArchiveConfiguration
    {
        public AuditArchiveConfiguration()
        {
            BulkNodeCount = 0;
            CopyRetryCount = 0;
            CopyRetryDelayMilliseconds = 0;
            CopyRetryDelayMultiplier = 0;
        }

        public int BulkNodeCount { get; set; }
        public int CopyRetryCount { get; set; }
        public int CopyRetryDelayMilliseconds { get; set; }
        public int CopyRetryDelayMultiplier { get; set; }
    }
}
