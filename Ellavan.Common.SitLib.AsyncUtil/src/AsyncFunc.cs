using System;
using System.Threading;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.AsyncUtil
{
	/// <summary>
	/// IAsyncResult wrapper
	/// </summary>
	/// <typeparam name="T">Delegate return type</typeparam>
	public class AsyncFunc<T>
	{
		/// <summary>
		/// BeginXXX delegate
		/// </summary>
		public Func<AsyncCallback, object, IAsyncResult> BeginInvoke { get; }

		/// <summary>
		/// EndXXX delegate
		/// </summary>
		public Func<IAsyncResult, T> EndInvoke { get; }

		/// <summary>
		/// Abort XXX delegate
		/// </summary>
		public Action<IAsyncResult> Abort { get; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="begin">BeginXXX delegate</param>
		/// <param name="end">EndXXX delegate</param>
		/// <param name="abort">Abort XXX delegate</param>
		public AsyncFunc(Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, T> end, Action<IAsyncResult> abort)
		{
			BeginInvoke = begin;
			EndInvoke = end;
			Abort = abort;
		}

		/// <summary>
		/// Read async result without timeout 
		/// </summary>
		/// <param name="af">AsyncFunc wrapper</param>
		/// <param name="ict">Cancellation token</param>
		public static T Wait(AsyncFunc<T> af, ICancellationToken ict)
		{
			// TimeSpan.MaxValue is the sentinel for "no timeout"; it selects the overloads without
			// a timeout argument, so it is never passed to a wait call.
			return Wait(af, TimeSpan.MaxValue, ict);
		}

		/// <summary>
		/// Read async result
		/// </summary>
		/// <param name="af">AsyncFunc wrapper</param>
		/// <param name="timeout">Timeout</param>
		/// <param name="ict">Cancellation token</param>
		/// <exception cref="TimeoutException">ResultState is Pending</exception>
		public static T Wait(AsyncFunc<T> af, TimeSpan timeout, ICancellationToken ict)
		{
			var timedOut = false;
			// No callback and no state are passed; completion is observed only through IsCompleted
			// and the wait handle.
			var iar = af.BeginInvoke(null, null);
			if (!iar.IsCompleted)
			{
				// A zero or negative timeout aborts a still pending operation at once, without
				// waiting.
				if (timeout <= TimeSpan.Zero)
				{
					timedOut = true;
					af.Abort(iar);
				}
				else if (ict != null)
				{
					int i;
					// Handle order matters: index 0 is the cancellation token, so WaitAny
					// returning 0 means cancellation won over completion.
					if (timeout == TimeSpan.MaxValue)
						i = WaitHandle.WaitAny(new[] {ict.WaitHandle, iar.AsyncWaitHandle});
					else
						i = WaitHandle.WaitAny(new[] {ict.WaitHandle, iar.AsyncWaitHandle}, timeout);
					timedOut = i == WaitHandle.WaitTimeout;
					// Both cancellation and timeout abort the operation; EndInvoke is still called
					// afterwards so the call pair is always closed.
					if (i == 0 || timedOut)
						af.Abort(iar);
				}
				else if (timeout == TimeSpan.MaxValue)
					iar.AsyncWaitHandle.WaitOne();
				else if (!iar.AsyncWaitHandle.WaitOne(timeout))
				{
					timedOut = true;
					af.Abort(iar);
				}
			}
			// EndInvoke is called on every path, including after an abort, and any exception it
			// throws is translated below.
			try
			{
				return af.EndInvoke(iar);
			}
			catch (Exception ex)
			{
				// After a timeout, whatever EndInvoke throws becomes a TimeoutException, even if
				// the token was also signalled.
				if (timedOut)
					throw new TimeoutException();
				if (ex is OperationCanceledException)
					throw;
				// Turns a failure caused by an abort on cancellation into
				// OperationCanceledException; when the token is not signalled, the original
				// exception is rethrown.
				ict?.ThrowIfCancellationRequested();
				throw;
			}
		}

	}

}
