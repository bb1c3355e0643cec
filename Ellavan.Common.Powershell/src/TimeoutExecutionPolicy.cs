/*
 * Runs a delegate asynchronously and blocks the caller until it finishes or the timeout elapses,
 * whichever comes first. The context overloads wrap the call in a parameterless closure. On
 * success, EndInvoke returns the result and rethrows any exception the task raised.
 */
using System;
using System.Threading;


namespace Ellavan.Common.Powershell
{
	internal static class TimeoutExecutionPolicy
	{
		public static void Execute(Action task, TimeSpan timeout)
		{
			IAsyncResult asyncResult = task.BeginInvoke(null, null);
			WaitOrTimeoutError(asyncResult.AsyncWaitHandle, timeout);
			task.EndInvoke(asyncResult);
		}

		public static void Execute<T>(Action<T> task, T context, TimeSpan timeout)
		{
			Execute(delegate
			{
				task(context);
			}, timeout);
		}

		public static TResult Execute<TResult>(Func<TResult> task, TimeSpan timeout)
		{
			IAsyncResult asyncResult = task.BeginInvoke(null, null);
			WaitOrTimeoutError(asyncResult.AsyncWaitHandle, timeout);
			return task.EndInvoke(asyncResult);
		}

		public static TResult Execute<T, TResult>(Func<T, TResult> task, T context, TimeSpan timeout)
		{
			return Execute(() => task(context), timeout);
		}

		private static void WaitOrTimeoutError(WaitHandle waitHandle, TimeSpan timeout)
		{
			// On timeout the exception is thrown before EndInvoke, and nothing stops the task, so
			// it keeps running.
			if (!waitHandle.WaitOne(timeout))
			{
				throw new TimeoutException("The operation has timed out.");
			}
		}
	}
}
