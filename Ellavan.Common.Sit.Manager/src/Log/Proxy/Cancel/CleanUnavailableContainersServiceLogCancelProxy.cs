#region Using

using System;

using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Status;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using static Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService;
	/// <summary>
	/// The clean unavailable containers service log cancel proxy.
	/// </summary>
	internal class CleanUnavailableContainersServiceLogCancelProxy
		: OperationServiceCoreLogProxyBase<ILog>, ILog
	{
		public CleanUnavailableContainersServiceLogCancelProxy(ILog target)
			: base(target)
		{
		}

		#region Implementation of ILog

		/// <summary>
		/// Cleans the container storage failed.
		/// </summary>
		/// <param name="containerKey">The container key.</param>
		/// <param name="exception">The exception.</param>
		public void CleanContainerStorageFailed(ContainerKey containerKey, Exception exception)
		{
			// A cancellation reported as a cleanup failure is rethrown rather than logged, so the
			// cleanup task stops instead of moving on to the next container.
			if (exception is OperationCanceledException)
			{
				// The original exception is kept as the inner exception, so its stack trace and
				// token stay available; the message is null, so the default message is used.
				throw new OperationCanceledException(null, exception);
			}
			// Any other failure is only logged, and the caller goes on as if nothing was thrown
			// here.
			this.target.CleanContainerStorageFailed(containerKey, exception);
		}

		/// <summary>
		/// Cleans the item storage failed.
		/// </summary>
		/// <param name="itemKey">The item key.</param>
		/// <param name="exception">The exception.</param>
		public void CleanItemStorageFailed(ItemKey itemKey, Exception exception)
		{
			// The same cancel check as for containers: a cancelled item cleanup ends the whole run
			// instead of being recorded as one failed item.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.CleanItemStorageFailed(itemKey, exception);
		}

		/// <summary>
		/// Cleans the operations storage failed.
		/// </summary>
		/// <param name="operationKey">The operation key.</param>
		/// <param name="exception">The exception.</param>
		public void CleanOperationsStorageFailed(global::Ellavan.Common.Sit.OperationService.Keys.OperationKey operationKey, Exception exception)
		{
			// The check comes before forwarding, so a cancellation is never written as an
			// operations cleanup failure.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.CleanOperationsStorageFailed(operationKey, exception);
		}

		/// <summary>
		/// Cleans the storage failed.
		/// </summary>
		/// <param name="exception">The exception.</param>
		public void CleanStorageFailed(Exception exception)
		{
			// An is-check also matches subclasses such as TaskCanceledException, so those
			// cancellations stop the run too.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.CleanStorageFailed(exception);
		}

		/// <summary>
		/// Cleans the security tokens failed.
		/// </summary>
		/// <param name="exception">The exception.</param>
		public void CleanSTSFailed(Exception exception)
		{
			// The rule is the same as in the other methods: cancellation is rethrown and
			// everything else is forwarded.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.CleanSTSFailed(exception);
		}

		/// <summary>
		/// Cleans the SIT status failed.
		/// </summary>
		/// <param name="exception">The exception.</param>
		public void CleanSitStatusFailed(Exception exception)
		{
			// Without this check, a cancelled status cleanup would be logged and the task would
			// keep running.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.CleanSitStatusFailed(exception);
		}

		#endregion
	}
}
