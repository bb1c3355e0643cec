using System;


namespace Ellavan.Common.Powershell
{
	/// <summary>
	/// Runs a task and retries it after failures. attemptCount 0 means one attempt; attemptCount 2
	/// means up to three.
	/// </summary>
	internal static class RetryExecutionPolicy
	{
		public static void Execute(Action action, int attemptCount, Action<Exception> handler)
		{
			Exception ex = null;
			int attempt = 0;
			do
			{
				attempt++;
				try
				{
					action();
				}
				catch (Exception ex2)
				{
					ex = ex2;
					// On the final failure the exception is rethrown with its original stack, and
					// handler is not called for it.
					if (attempt > attemptCount)
					{
						throw;
					}
					handler?.Invoke(ex);
					continue;
				}
				// Success leaves the loop at once, so a passing task runs only once.
				break;
			}
			while (attempt <= attemptCount);
		}

		public static TResult Execute<TResult>(Func<TResult> action, int attemptCount, Action<Exception> handler)
		{
			TResult result = default(TResult);
			int attempt = 0;
			do
			{
				attempt++;
				try
				{
					return action();
				}
				catch (Exception obj)
				{
					if (attempt > attemptCount)
					{
						throw;
					}
					handler?.Invoke(obj);
				}
			}
			while (attempt <= attemptCount);
			// Reached only if attemptCount is negative, in which case the task still runs once and
			// failure is thrown.
			return result;
		}

		public static void Execute(Action task, int retryCount)
		{
			Execute(task, retryCount, null);
		}

		public static void Execute<T>(Action<T> task, T context, int retryCount)
		{
			Execute(task, context, retryCount, null);
		}

		public static TResult Execute<TResult>(Func<TResult> task, int retryCount)
		{
			return Execute(task, retryCount, null);
		}

		public static TResult Execute<T, TResult>(Func<T, TResult> task, T context, int retryCount)
		{
			return Execute(task, context, retryCount, null);
		}

		/// <summary>
		/// Captures context in a closure so the parameterless overload does the retrying.
		/// </summary>
		public static void Execute<T>(Action<T> task, T context, int retryCount, Action<Exception> onFailAction)
		{
			Execute(delegate
			{
				task(context);
			}, retryCount, onFailAction);
		}

		public static TResult Execute<T, TResult>(Func<T, TResult> task, T context, int retryCount, Action<Exception> onFailAction)
		{
			return Execute(() => task(context), retryCount, onFailAction);
		}
	}
}
