// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176): the result
// of a collector run as its health records give it.
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.Vma.Common.Logging
{
    public static class LoggingHelper
    {
        /// <summary>Error and Fatal records give Error, Warning records Warning; a level missing counts as zero.</summary>
        public static CollectResult GetCollectResult(IHealthDataProvider healthDataProvider)
        {
            var summary = healthDataProvider.GetLogEventsSummary();
            var result = CollectResult.Completed;
            if (Count(summary, LogEventLevel.Error) + Count(summary, LogEventLevel.Fatal) > 0)
                result |= CollectResult.Error;
            if (Count(summary, LogEventLevel.Warning) > 0)
                result |= CollectResult.Warning;
            return result;
        }

        public static void TraceCollectionResult(IHealthDataProvider healthDataProvider)
        {
            foreach (var level in healthDataProvider.GetLogEventsSummary())
                Trace.TraceInformation($"Health records {level.Key}: {level.Value}");
        }

        private static uint Count(IDictionary<LogEventLevel, uint> summary, LogEventLevel level) =>
            summary.TryGetValue(level, out uint count) ? count : 0;
    }
}
