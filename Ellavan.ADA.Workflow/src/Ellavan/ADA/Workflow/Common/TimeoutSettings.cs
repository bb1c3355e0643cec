/*
 * Plain settings holder with retry count, delay in milliseconds and delay multiplier for two kinds
 * of copy; no logic reads them here.
 */
namespace Ellavan.ADA.Workflow.Common
{
    public class TimeoutSettings
    {
        public int AuditCoreCopyRetryCount { get; set; }
        public int AuditCoreCopyRetryDelayMilliseconds { get; set; }
        public int AuditCoreCopyRetryDelayMultiplier { get; set; }
        
        public int CommonCopyRetryCount { get; set; }
        public int CommonCopyRetryDelayMilliseconds { get; set; }
        public int CommonCopyRetryDelayMultiplier { get; set; }
    }
}
