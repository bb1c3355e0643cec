using System;

namespace Ellavan.Common.Services.Threading
{
    /// <summary>
    /// One monitored span of InterProcessWatchdog: Enter sets the time by which Leave must come,
    /// Leave lifts it, and Dispose makes the watchdog drop the context.
    /// </summary>
    internal sealed class WatchdogContext : IWatchdogContext
    {
        private DateTime m_timeoutTime = DateTime.MaxValue;
        private volatile bool m_isInvalid;

        public DateTime TimeoutTime
        {
            get { lock (this) return m_timeoutTime; }
        }

        public bool IsInvalid
        {
            get { return m_isInvalid; }
        }

        public void Enter(TimeSpan timeout)
        {
            lock (this) m_timeoutTime = DateTime.Now + timeout;
        }

        public void Enter(int timeoutMilliseconds)
        {
            Enter(TimeSpan.FromMilliseconds(timeoutMilliseconds));
        }

        public void Leave()
        {
            lock (this) m_timeoutTime = DateTime.MaxValue;
        }

        public void Dispose()
        {
            m_isInvalid = true;
        }
    }
}
