// Added: missing from the tree; written from its callers (AzureAdCollectorSettings, read from the
// collector's XML settings file, and MsGraphApiWorkflowManager): how the Graph audit log is read.
// The defaults are those of the classes the values go to (MsGraphEventProcessor,
// BatcherPolicySettings, RetryAfterBatcherPolicy).
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd
{
    public sealed class AuditLogCollectorSettings
    {
        /// <summary>How many batches run at once.</summary>
        public int BatchesNumber { get; set; } = 1;

        /// <summary>Requests in one Graph batch (Graph takes at most 20).</summary>
        public int NumberOfRequestsInASingleBatch { get; set; } = 20;

        /// <summary>Seconds between two audit log requests.</summary>
        public int MinimalAuditLogRequestInterval { get; set; }

        /// <summary>Seconds to wait before the next page is asked for.</summary>
        public int MinimalNextPageQueryWaitTime { get; set; } = BatcherPolicySettings.DefaultNextLinkWaitTime;

        /// <summary>When set, a throttled request waits at least MinimalRetryAfterValueWaitTime seconds.</summary>
        public bool TrustMinimalRetryAfterValueAuditLog { get; set; }

        public int MinimalRetryAfterValueWaitTime { get; set; } = RetryAfterBatcherPolicy.DefaultMinimalRetryAfterWaitTime;

        /// <summary>Seconds that each run reads again before the last event written.</summary>
        public int AuditLogBackwardEventOverlap { get; set; } = 60;

        /// <summary>Whether the events go into several files instead of one.</summary>
        public bool CollectEventsInMultipleFiles { get; set; }

        public override string ToString()
        {
            return $"BatchesNumber: {BatchesNumber}, NumberOfRequestsInASingleBatch: {NumberOfRequestsInASingleBatch}, " +
                   $"MinimalAuditLogRequestInterval: {MinimalAuditLogRequestInterval}, MinimalNextPageQueryWaitTime: {MinimalNextPageQueryWaitTime}, " +
                   $"TrustMinimalRetryAfterValueAuditLog: {TrustMinimalRetryAfterValueAuditLog}, MinimalRetryAfterValueWaitTime: {MinimalRetryAfterValueWaitTime}, " +
                   $"AuditLogBackwardEventOverlap: {AuditLogBackwardEventOverlap}, CollectEventsInMultipleFiles: {CollectEventsInMultipleFiles}";
        }
    }
}
