/*
 * Computes how long to wait, in milliseconds, before retrying after a failure. The delay grows
 * exponentially from TimeoutSettings when AuditCoreExceptionAnalyzer recognizes the exception, and
 * is -1 for any other exception or once the configured retry count is exceeded.
 */
using System;
using System.Diagnostics;

namespace Ellavan.ADA.Workflow.Common
{
    public class AttemptTimeoutService
    {
        public TimeoutSettings settings;

        public AttemptTimeoutService(TimeoutSettings settings)
        {
            this.settings = settings;
        }

        public int GetAttemptTimeout(int failedAttemptsCount, Exception ex)
        {
            if (failedAttemptsCount < 0)
            {
                throw new ArgumentException(@"failedAttemptsCount can't be negative", @"failedAttemptsCount");
            }
            var delay = -1;

            if (AuditCoreExceptionAnalyzer.SupportedException(ex))
            {
                var baseDelay = settings.AuditCoreCopyRetryDelayMilliseconds;
                var multiplier = settings.AuditCoreCopyRetryDelayMultiplier;
                var retries = settings.AuditCoreCopyRetryCount;

                if (failedAttemptsCount > retries)
                {
                    delay = -1;
                }
                else
                {
                    // The delay is baseDelay times multiplier to the power failedAttemptsCount -
                    // 1: base 1000, multiplier 2 and a third failure give 1000 * 4 = 4000, while a
                    // count of 0 gives Pow 0.5, truncated to 0.
                    delay = baseDelay * (int)Math.Pow(multiplier, failedAttemptsCount - 1);
                }
                Trace.TraceInformation(@"AttemptTimeout: ff={0}, delay={1}", failedAttemptsCount, delay);
            }
            return delay;
        }
    }
}
