/*
 * Decides whether a collect interval should run, and reports intervals that have used up their
 * retries. The constructor takes a "fast" interval from the generator once and keeps it in UTC.
 * ValidateDates rejects intervals that lie inside that fast interval and trims intervals that
 * reach into it. ValidateTryCountAndReport compares the try count with the configured retry limit.
 * A failure report always goes to trace output, and it reaches the logger only when logFailures is
 * true.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAd.GraphAPILogons.Collector;
using Ellavan.O365.AzureAdResources;

namespace Ellavan.O365.AzureAd.GraphApiLogons.Collector
{
    public class GraphApiLogonIntervalValidator
    {
        private ILogger logger;
        private int failRetryCount;
        private string monitoringPlanName;
        private DateTime fastIntervalStart;
        private DateTime fastIntervalEnd;
        private bool logFailures = true;

        public GraphApiLogonIntervalValidator(
          GraphApiLogonsVerifierSettings settings,
          ILogger logger,
          string moName,
          FastCollectIntervalGenerator fastIntervalGen)
        {
            this.logger = logger;
            this.monitoringPlanName = moName;
            this.failRetryCount = settings.FailIntervalRetryCount;
            // The constructor sets logFailures to false, so ReportFailedInterval stops after the
            // trace line and builds no ServiceRecord.
            this.logFailures = false;
            fastIntervalGen.GetInterval(out this.fastIntervalStart, out this.fastIntervalEnd);
            this.fastIntervalStart = this.fastIntervalStart.ToUniversalTime();
            this.fastIntervalEnd = this.fastIntervalEnd.ToUniversalTime();
        }

        /// <summary>
        /// Returns true while TryCount is below FailIntervalRetryCount. With a limit of 3, counts 0
        /// to 2 pass, and a count of 3 or more reports the range and returns false.
        /// </summary>
        public bool ValidateTryCountAndReport(GraphApiCollectInterval interval)
        {
            if (interval.TryCount < this.failRetryCount)
                return true;
            this.ReportFailedInterval(interval.Start, interval.End);
            return false;
        }

        public bool ValidateDates(GraphApiCollectInterval interval)
        {
            // Changes the caller's interval object in place, so the caller continues with the UTC
            // (and possibly trimmed) bounds.
            interval.Start = interval.Start.ToUniversalTime();
            interval.End = interval.End.ToUniversalTime();
            // An interval that lies wholly inside the fast interval is already covered, so it is
            // rejected.
            if (interval.End <= this.fastIntervalEnd && interval.Start >= this.fastIntervalStart)
                return false;
            // Any interval that ends at or after the fast start is cut to end one second before
            // it. For example, with a fast start of 10:00:00, the range 09:50 to 10:05 becomes
            // 09:50 to 09:59:59. An interval that starts after the fast start is also cut here,
            // which leaves End before Start.
            if (interval.End >= this.fastIntervalStart)
                interval.End = this.fastIntervalStart.AddSeconds(-1.0);
            // Returns false when trimming leaves an empty or inverted range.
            return interval.Start < interval.End;
        }

        private void ReportFailedInterval(DateTime start, DateTime end)
        {
            string message = string.Format(Resources.Resources.GraphApiLogonsFailedIntervalWarning, (object)start, (object)end);
            Trace.TraceInformation(" warning: " + message);
            if (!this.logFailures)
                return;
            ServiceRecord record = new ServiceRecord(message, this.monitoringPlanName, (Status)2, CollectorResources.EventSource);
            this.logger.LogRecord(record);
        }
    }
}
