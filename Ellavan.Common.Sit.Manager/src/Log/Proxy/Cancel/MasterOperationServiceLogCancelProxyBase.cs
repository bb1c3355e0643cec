#region Using

using System;

using Ellavan.Common.Sit.OperationService;

#endregion

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
	/// <summary>
	/// This is an abstract base for relays whose logger also reports adding, removing and updating
	/// services; T must implement that logger interface and is the type of target.
	/// </summary>
	internal abstract class MasterOperationServiceLogCancelProxyBase<T>
		: OperationServiceCoreLogProxyBase<T>, global::Ellavan.Common.Sit.OperationService.MasterOperationService.ILog
		where T : class, global::Ellavan.Common.Sit.OperationService.MasterOperationService.ILog
	{
		protected MasterOperationServiceLogCancelProxyBase(T target)
			: base(target)
		{
		}

		#region Implementation of ILog

		/// <summary>
		/// Adds the service failed.
		/// </summary>
		/// <param name="operationKey">The operation key.</param>
		/// <param name="exception">The exception.</param>
		public void AddServiceFailed(global::Ellavan.Common.Sit.OperationService.Keys.OperationKey operationKey, Exception exception)
		{
			// Cancellation during service registration is rethrown with the original as its inner
			// exception, and it is not logged.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.AddServiceFailed(operationKey, exception);
		}

		/// <summary>
		/// Removes the service failed.
		/// </summary>
		/// <param name="operationKey">The operation key.</param>
		/// <param name="exception">The exception.</param>
		public void RemoveServiceFailed(global::Ellavan.Common.Sit.OperationService.Keys.OperationKey operationKey, Exception exception)
		{
			// This applies the same rule to removal, so a cancelled removal ends the master
			// operation.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.RemoveServiceFailed(operationKey, exception);
		}

		/// <summary>
		/// Updates the service failed.
		/// </summary>
		/// <param name="operationKey">The operation key.</param>
		/// <param name="exception">The exception.</param>
		public void UpdateServiceFailed(global::Ellavan.Common.Sit.OperationService.Keys.OperationKey operationKey, Exception exception)
		{
			// This applies the same rule to updates; only failures that are not cancellations
			// reach the logger.
			if (exception is OperationCanceledException)
			{
				throw new OperationCanceledException(null, exception);
			}
			this.target.UpdateServiceFailed(operationKey, exception);
		}

		#endregion
	}
}
