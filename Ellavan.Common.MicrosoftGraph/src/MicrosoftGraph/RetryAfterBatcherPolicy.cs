/*
 * Batcher policy that raises any Retry-After wait below a floor up to that floor and traces each
 * such adjustment with the request id. Waits at or above the floor pass through unchanged.
 */
using System.Diagnostics;

namespace Ellavan.Common.MicrosoftGraph
{
    public class RetryAfterBatcherPolicy : BatcherPolicy
    {
        /// <summary>
        /// Default floor for the wait, in seconds.
        /// </summary>
        public const int DefaultMinimalRetryAfterWaitTime = 60;
        private readonly int m_retryAfterMinWaitTime;

        public RetryAfterBatcherPolicy(BatcherPolicySettings policySettings = null,
          int minimalRetryAfterWaitTime = DefaultMinimalRetryAfterWaitTime) : base(policySettings)
        {
            m_retryAfterMinWaitTime = minimalRetryAfterWaitTime;
        }

        protected override double GetRetryAfterTime(BatchResponse r, double retryAfter)
        {
            return CalculateRetryAfter(r, retryAfter);
        }
        
        private double CalculateRetryAfter(BatchResponse batchResponse, double secondsToWait)
        {
            // With the default floor of 60, a wait of 90 returns 90, a wait of 60 returns 60, and
            // a wait of 5 is raised to 60 and traced.
            if (m_retryAfterMinWaitTime <= secondsToWait)
            {
                return secondsToWait;
            }

            var logMessage = "Adjusting 'Retry-After' wait time for the requestId '" + batchResponse.Request.RequestId + "'" + $" to {m_retryAfterMinWaitTime} seconds.";
            Trace.TraceInformation(logMessage);
            return m_retryAfterMinWaitTime;
        }
    }
}
