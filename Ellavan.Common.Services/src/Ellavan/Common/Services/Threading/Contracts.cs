/*
 * Small threading contracts: a liveness signal, a cancellation token and the source that cancels
 * it, and a thread pool that queues actions with or without one typed argument.
 */
using System;

namespace Ellavan.Common.Services.Threading
{
	public interface IWatchdogSignal
	{
		void SignalAlive();
	}

	public interface ICancellationToken
	{
		bool IsCancellationRequested { get; }

		void ThrowIfCancellationRequested();
	}
	
	public interface ICancellationTokenSource
	{
		void Cancel();

		bool IsCancellationRequested { get; }

		ICancellationToken Token { get; }
	}

    public interface IThreadPool
    {
		void QueueUserWorkItem<T>(Action<T> action, T arg);
		void QueueUserWorkItem(Action action);
    }
}
