/*
 * Decides whether state-in-time processing applies to a container, and compares or truncates times
 * at minute precision. It also finds containers where that processing was turned off between two
 * configuration snapshots. Finally, it times a delegate and writes the elapsed milliseconds to the
 * trace log. The Func variant wraps its function in an Action, so both timing methods share one
 * timing path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces;

namespace Ellavan.Spa.Common.Sit.Deprecated.Helpers
{
    public static class FactoriesAndHelpers
    {
        public static Boolean IsStateInTimeShouldBeProcessed(IContainerConfiguration configuration)
        {
            // All three flags must be enabled: audit system, state in time and reporting.
            if (configuration.AuditSystem.Enabled && configuration.StateInTime.Enabled)
                return configuration.Reporting.Enabled;

            return false;
        }

        public static Boolean CompareWithMinutePrecision(this DateTime dt1, DateTime dt2)
        {
            // Seconds and smaller units are ignored, so 10:15:59 and 10:15:00 on the same day
            // compare equal.
            return dt1.Date == dt2.Date && dt1.Hour == dt2.Hour && dt1.Minute == dt2.Minute;
        }

        public static DateTime DiscardSeconds(this DateTime dateTime)
        {
            // Only whole seconds are removed, so milliseconds remain: 10:15:42.250 becomes
            // 10:15:00.250.
            return dateTime - TimeSpan.FromSeconds(dateTime.Second);
        }

        public static IEnumerable<Guid> GetContainerIdsWhereSitHasBeenSwitchedOff(IEnumerable<IContainerConfiguration> previousConfiguration, IEnumerable<IContainerConfiguration> currentConfiguration)
        {
            if (previousConfiguration == null) throw new ArgumentNullException(nameof(previousConfiguration));
            if (currentConfiguration == null) throw new ArgumentNullException(nameof(currentConfiguration));

            // Each previous entry is paired with the first current entry that has the same Id.
            // Containers missing from the current list are dropped. A container is kept only if
            // processing applied before and no longer applies.
            return previousConfiguration
                .ToDictionary(x => x, x => currentConfiguration.FirstOrDefault(y => y.Id == x.Id))
                .Where(x => x.Value != null && IsStateInTimeShouldBeProcessed(x.Key) && !IsStateInTimeShouldBeProcessed(x.Value))
                .Select(x => x.Key.Id);
        }

        public static T ExecuteFunctionWithTimeMeasure<T>(Func<T> function, string functionName, ITraceLogger trace)
        {
            T result = default(T);

            // The lambda captures result, so the value assigned inside the action is visible after
            // ExecuteActionWithTimeMeasure returns.
            Action action = () =>
            {
                result = function();
            };

            ExecuteActionWithTimeMeasure(action, functionName, trace);

            return result;
        }

        public static void ExecuteActionWithTimeMeasure(Action action, string actionName, ITraceLogger trace)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                action();
            }
            finally
            {
                sw.Stop();
                // Logging in the finally block records the elapsed time even when the action
                // throws. The exception then still propagates to the caller.
                trace.TraceInformation($"Function [{actionName}] took [{sw.ElapsedMilliseconds}] milliseconds");
            }
        }
    }
}
