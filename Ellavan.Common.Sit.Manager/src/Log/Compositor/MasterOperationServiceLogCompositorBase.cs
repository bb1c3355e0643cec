/*
 * Fans master operation service failure reports out to component loggers: each method hands the
 * inherited ExecuteActionForAllComponents a lambda that repeats the same call on a component.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Manager.Log;
using Ellavan.Common.Sit.Status;
using ParameterCollection = System.Collections.Generic.IReadOnlyDictionary<string, object>;
using Ellavan.Common.Sit.OperationService.Keys;


namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using static Ellavan.Common.Sit.OperationService.MasterOperationService;
	/// <summary>
	/// T must implement the same log interface this class implements, so any component can take
	/// each forwarded call.
	/// </summary>
	internal abstract class MasterOperationServiceLogCompositorBase<T> : OperationServiceCoreLogCompositorBase<T>, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog where T : Ellavan.Common.Sit.OperationService.MasterOperationService.ILog
	{
	    /// <summary>
	    /// The components go unchanged to the base constructor, and this class keeps no state of
	    /// its own.
	    /// </summary>
	    protected MasterOperationServiceLogCompositorBase(params T[] components)
	        : base(components)
	    {
	    }

		public void AddServiceFailed(OperationKey key, Exception exception)
		{
			ExecuteActionForAllComponents(loger => loger.AddServiceFailed(key, exception));
		}

		public void RemoveServiceFailed(OperationKey key, Exception exception)
		{
			ExecuteActionForAllComponents(loger => loger.RemoveServiceFailed(key, exception));
		}

		/// <summary>
		/// The lambda captures key and exception, so each component gets the same arguments.
		/// </summary>
		public void UpdateServiceFailed(OperationKey key, Exception exception)
		{
			ExecuteActionForAllComponents(loger => loger.UpdateServiceFailed(key, exception));
		}
	}
}
