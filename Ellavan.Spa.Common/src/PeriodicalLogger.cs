// Written from their callers (171 SpaInstanceHost, ServiceHostProxy, SitInstanceManager): a value
// holder that can be read and replaced, and a logger that writes the same warning at most once a period.
using System;
using System.Collections.Generic;
using Common.Logging;

namespace Ellavan.Spa.Common
{
    public class WrapperTemplate<T>
    {
        private readonly object sync = new object();
        private T value;

        public WrapperTemplate(T value)
        {
            this.value = value;
        }

        public T Get()
        {
            lock (sync)
                return value;
        }

        public void Set(T newValue)
        {
            lock (sync)
                value = newValue;
        }
    }

    public class PeriodicalLogger
    {
        private readonly ILog log;
        private readonly TimeSpan period;
        private readonly Dictionary<string, DateTime> lastWritten = new Dictionary<string, DateTime>();

        public PeriodicalLogger(ILog log, TimeSpan period)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.period = period;
        }

        /// <summary>Writes the warning unless the same text was written within the period.</summary>
        public void WriteWarning(string message)
        {
            var now = DateTime.UtcNow;
            lock (lastWritten)
            {
                if (message != null && lastWritten.TryGetValue(message, out var last) && now - last < period)
                    return;
                if (message != null)
                    lastWritten[message] = now;
            }
            log.Warn(message);
        }
    }
}
