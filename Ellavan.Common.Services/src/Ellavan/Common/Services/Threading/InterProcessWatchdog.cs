/*
 * Watches registered contexts from a background thread and keeps an external liveness signal going
 * while all of them are on time. Every 60 seconds the thread drops invalid contexts and checks
 * that no remaining TimeoutTime has passed. It then either calls SignalAlive or logs a warning and
 * stops for good. CreateContext callers and the thread share the list, so both lock it; Dispose
 * only sets the flag the loop reads.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

#endregion

namespace Ellavan.Common.Services.Threading
{
    public class InterProcessWatchdog : IWatchdog, IDisposable
    {
        private readonly List<WatchdogContext> m_contexts = new List<WatchdogContext>();
        private volatile bool m_disposed;
        private readonly IWatchdogSignal m_watchdogSignal;

        #region Constructors

        public InterProcessWatchdog(IWatchdogSignal watchdogSignal)
        {
            m_watchdogSignal = watchdogSignal;

            // The signal field is assigned before the thread starts because Run uses it at once;
            // IsBackground keeps the thread from holding the process open.
            var thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        #endregion

        #region Methods

        #endregion

        #region IWatchdog Members

        public IWatchdogContext CreateContext()
        {
            var context = new WatchdogContext();
            lock (m_contexts)
            {
                m_contexts.Add(context);
            }

            return context;
        }

        public void Dispose()
        {
            if (m_disposed) return;
            m_disposed = true;
        }

        #endregion

        private void Run()
        {
            try
            {
                while (!m_disposed)
                {
                    bool isEveryoneAlive;
                    lock (m_contexts)
                    {
                        m_contexts.RemoveAll(a => a.IsInvalid);

                        // All returns true on an empty list, so the signal keeps firing while no
                        // context is registered.
                        isEveryoneAlive = m_contexts.All(a => a.TimeoutTime >= DateTime.Now);
                    }

                    if(isEveryoneAlive)
                    {
                        SignalAlive();
                    }
                    else
                    {
                        Trace.TraceWarning("[InterProcessWatchdog] someone is not alive");
                        m_disposed = true;
                    }

                    // The loop reads m_disposed only after this sleep, so Dispose or a failed
                    // check ends the thread up to 60 seconds later.
                    Thread.Sleep(60000);
                }
            }
            catch(Exception ex)
            {
                Trace.TraceError("[Session Monitor] error occurred", ex);
            }
        }

        private void SignalAlive()
        {
            m_watchdogSignal.SignalAlive();
        }
    }
}
