/*
 * Computes a trigger's next fire time from a fixed interval, moved earlier by a precision margin.
 */
using System;

namespace Ellavan.Auditing.Services
{
    public class EveryTimeIntervalTrigger : ITrigger
    {
        private readonly TimeSpan _interval;
        private readonly TimeSpan _precision;

        public EveryTimeIntervalTrigger(TimeSpan interval, TimeSpan precision)
        {
            this._interval = interval;
            this._precision = precision;
        }
        public DateTime GetNextFireTimeUtc(DateTime previousFireTime)
        {
            // Example: interval 10 min, precision 1 min and previous 12:00 give 12:09; if the
            // precision exceeds the interval, the previous time is returned unchanged.
            return _interval >= _precision
                ? previousFireTime + this._interval - this._precision
                : previousFireTime;
        }
    }
}
