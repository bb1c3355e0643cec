/*
 * Wraps another statistics sender, times each of its sends and reports the elapsed milliseconds
 * through a required callback.
 */
using System;
using System.Diagnostics;

namespace Ellavan.Common.CollectorStatistics
{
    using Interface;

    internal class StatisticsSenderToAuditCoreDecorator : IStatisticsSender
    {
        readonly IStatisticsSender _inner;
        readonly Action<string> _performanceAction;
        /// <summary>
        /// Each decorator has one stopwatch, which is restarted at the start of every Send.
        /// </summary>
        readonly Stopwatch _stopwatch = new Stopwatch();

        public StatisticsSenderToAuditCoreDecorator(
            IStatisticsSender inner,
            Action<string> performanceAction)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
            _performanceAction = performanceAction ?? throw new ArgumentNullException(nameof(performanceAction));
        }

        public void Send(object statisticsObject)
        {
            try
            {
                _stopwatch.Restart();

                _inner.Send(statisticsObject);
            }
            finally
            {
                // Because this runs in finally, the timing is reported even when the inner send
                // throws, and the exception still propagates to the caller.
                _stopwatch.Stop();
                _performanceAction?.Invoke("Statistics sending took " + _stopwatch.ElapsedMilliseconds + "ms; request size in bytes: ");
            }
        }
    }
}
