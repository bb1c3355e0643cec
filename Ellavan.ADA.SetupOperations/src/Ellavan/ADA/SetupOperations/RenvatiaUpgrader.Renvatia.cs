/*
 * Runs one RenvatiaTasksUpgrader pass through TimedInvoker with a two-minute limit and logs how
 * long it took. Any exception is logged and not rethrown, including the TimeoutException raised
 * when the limit passes. The duration is logged only when the pass finishes in time.
 */
using System;
using System.Diagnostics;

namespace Ellavan.ADA.SetupOperations
{
    public static class RenvatiaUpgrader
    {
        public readonly static TimeSpan TasksUpgradeTimeout = new TimeSpan(0, 2, 0);

        public static void Upgrade()
        {
            try
            {
                var message = "Upgrader Version";
                Trace.TraceInformation(message);

                var stopwatch = new Stopwatch();
                stopwatch.Start();
                var begin = new TimedInvoker.WorkDelegate(() =>
                {
                    var upgradeTasks = new RenvatiaTasksUpgrader();
                    upgradeTasks.UpgradeTasks();
                });
                // Reaching the limit ends the wait only; the upgrade delegate is not cancelled.
                TimedInvoker.InvokeWithTimeout(begin, TasksUpgradeTimeout);
                stopwatch.Stop();
                Trace.TraceInformation($"Process duration: {stopwatch.Elapsed}");
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Error on upgrade: {ex}");
            }
        }
    }
}
