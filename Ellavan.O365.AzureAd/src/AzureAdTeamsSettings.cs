using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd
{
    public class AzureAdTeamsSettings
    {
        public bool TeamsCollectingEnabled { get; set; } = true;

        /// <summary>
        /// Defaults: 100 items per work batch, 2 global retries 10 seconds apart, 20 requests per
        /// Graph batch.
        /// </summary>
        public int TeamsWorkBatch { get; set; } = 100;

        public int TeamsMembershipWorkBatch { get; set; } = 100;

        public int GlobalRetryCount { get; set; } = 2;

        public int GlobalRetryTimeoutSec { get; set; } = 10;

        public int MsGraphBatchSize { get; set; } = 20;

        /// <summary>
        /// Number of trying to receive a full report in case of errors.
        /// Error is: the page is fully rendered (Count == true), but the total number of objects received is less than the declared number of objects.
        /// </summary>
        public int BatchingErrorRetryCount { get; set; } = 3;

        /// <summary>
        /// No initializer, so it defaults to 0.
        /// </summary>
        public int BatchingNextPageWaitTime { get; set; }

        /// <summary>
        /// The minimum time to wait before getting the next page, regardless of the received Retry-After time out
        /// </summary>
        public int BatchingMandatoryWaitTime { get; set; } = 0;

        /// <summary>
        /// Always wait the duration of Retry-After time when HttpResponseCode = 429
        /// </summary>
        public bool BatchingEnsureRetryAfterTime { get; set; }

        /// <summary>
        /// The minimum wait time in case of HTTP 429 error if Retry-After time is missing
        /// </summary>
        public int BatchingMinimumRetryAfterTime { get; set; } = 60;

        /// <summary>
        /// Each value ends with a newline, including the last.
        /// </summary>
        public override string ToString()
        {
            string result =  $"TeamsCollectingEnabled: {TeamsCollectingEnabled}"  + '\n';
            result +=        $"TeamsWorkBatch: {TeamsWorkBatch}"                   + '\n';
            result +=        $"TeamsMembershipWorkBatch: {TeamsMembershipWorkBatch}" + '\n';
            result +=        $"GlobalRetryCount: {GlobalRetryCount}"                 + '\n';
            result +=        $"GlobalRetryTimeoutSec: {GlobalRetryTimeoutSec}"       + '\n';
            result +=        $"MsGraphBatchSize: {MsGraphBatchSize}"                 + '\n';
            result +=        $"BatchingErrorRetryCount: {BatchingErrorRetryCount}"   + '\n';
            result +=        $"BatchingNextPageWaitTime: {BatchingNextPageWaitTime}" + '\n';
            result +=        $"BatchingMandatoryWaitTime: {BatchingMandatoryWaitTime}" + '\n';
            result +=        $"BatchingEnsureRetryAfterTime: {BatchingEnsureRetryAfterTime}" + '\n';
            result +=        $"BatchingMinimumRetryAfterTime: {BatchingMinimumRetryAfterTime}" + '\n';
            return result;
        }
    }
}
