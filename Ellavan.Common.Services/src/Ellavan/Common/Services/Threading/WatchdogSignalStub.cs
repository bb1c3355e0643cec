/*
 * An IWatchdogSignal whose SignalAlive only writes a trace message and signals nothing.
 */
using System.Diagnostics;

namespace Ellavan.Common.Services.Threading
{
    public class WatchdogSignalStub : IWatchdogSignal
    {
        public void SignalAlive()
        {
            Trace.TraceInformation(@"Watchdog signal. Not used in remote mode");
        }
    }
}
