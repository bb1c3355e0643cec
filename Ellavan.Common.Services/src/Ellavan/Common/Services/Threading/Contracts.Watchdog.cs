/*
 * A watchdog hands out disposable contexts; code calls Enter with a timeout before the guarded
 * work and Leave after it.
 */
using System;

namespace Ellavan.Common.Services.Threading
{
	public interface IWatchdog : IDisposable
    {
        IWatchdogContext CreateContext();
    }

    public interface IWatchdogContext : IDisposable
    {
        void Enter(TimeSpan timeout);
        void Enter(int timeoutMilliseconds);
        void Leave();
    }
}
