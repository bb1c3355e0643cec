/*
 * Runs a delegate through a retry policy, and the whole retry run is nested inside a timeout
 * policy. The timeout policy therefore receives every attempt as one delegate. Retries are handed
 * a callback that builds a throttling handler for each exception, with a fixed sleep as its
 * waiting step.
 */
using System;
using System.Threading;
using Ellavan.Common.Services;
namespace Ellavan.Common.AzureApi
{
	public class DefaultWebExecutor : Executor
	{
		private readonly TimeSpan _operationTimeout;

		private readonly TimeSpan _retryTimeout;

		private readonly int _retryCount;

		public DefaultWebExecutor(TimeSpan operationTimeout, TimeSpan retryTimeout, int retryCount)
		{
			this._operationTimeout = operationTimeout;
			this._retryTimeout = retryTimeout;
			this._retryCount = retryCount;
		}

		private void CalculateRetryIntervalForThrottling(Exception exception)
		{
			// Builds a new handler for each exception. The handler is given OnHandleWaitingTime as
			// its waiting callback.
			new AzureThrottlingRetryHandler(OnHandleWaitingTime).HandleException(exception);
		}

		public override TResult Execute<TResult>(Func<TResult> func)
		{
			return TimeoutExecutionPolicy.Execute(() => RetryExecutionPolicy.Execute(func, _retryCount, CalculateRetryIntervalForThrottling), _operationTimeout);
		}

		public override void Execute(Action action)
		{
			TimeoutExecutionPolicy.Execute(delegate
			{
				RetryExecutionPolicy.Execute(action, _retryCount, CalculateRetryIntervalForThrottling);
			}, _operationTimeout);
		}

		private void OnHandleWaitingTime(Exception exc)
		{
			// Blocks the calling thread for the same fixed interval every time it is invoked; the
			// wait never grows.
			Thread.Sleep(_retryTimeout);
		}
	}
}
