// Written from RetentionLog, the only caller of the retention proxies: a run's failure reaches the
// wrapped log only once the retention executor lets it through (after the operation's configured
// retention count of failures in a row); a successful run resets that count. Every other event
// passes through unchanged.
using System;

using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.RetentionExecutor;

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Retention
{
	internal abstract class OperationServiceCoreLogRetentionProxyBase<T> : OperationServiceCoreLogProxyBase<T>, OperationServiceCore.ILog
		where T : class, OperationServiceCore.ILog
	{
		protected readonly IRetentionExecutor retentionExecutor;

		protected OperationServiceCoreLogRetentionProxyBase(T target, IRetentionExecutor retentionExecutor)
			: base(target)
		{
			this.retentionExecutor = retentionExecutor ?? throw new ArgumentNullException(nameof(retentionExecutor));
		}

		public new void ExecuteOperationSucceeded()
		{
			this.retentionExecutor.ResetRetentionState();
			this.target.ExecuteOperationSucceeded();
		}

		public new void ExecuteOperationFailed(Exception ex)
		{
			this.retentionExecutor.ExecuteIfRetentionExceeded(() => this.target.ExecuteOperationFailed(ex));
		}
	}

	internal class OperationServiceCoreLogRetentionProxy : OperationServiceCoreLogRetentionProxyBase<OperationServiceCore.ILog>
	{
		public OperationServiceCoreLogRetentionProxy(OperationServiceCore.ILog target, IRetentionExecutor retentionExecutor)
			: base(target, retentionExecutor)
		{
		}
	}

	internal class MasterOperationServiceLogRetentionProxy : OperationServiceCoreLogRetentionProxyBase<MasterOperationService.ILog>, MasterOperationService.ILog
	{
		public MasterOperationServiceLogRetentionProxy(MasterOperationService.ILog target, IRetentionExecutor retentionExecutor)
			: base(target, retentionExecutor)
		{
		}

		public void AddServiceFailed(global::Ellavan.Common.Sit.OperationService.Keys.OperationKey key, Exception ex)
		{
			this.target.AddServiceFailed(key, ex);
		}

		public void RemoveServiceFailed(global::Ellavan.Common.Sit.OperationService.Keys.OperationKey key, Exception ex)
		{
			this.target.RemoveServiceFailed(key, ex);
		}

		public void UpdateServiceFailed(global::Ellavan.Common.Sit.OperationService.Keys.OperationKey key, Exception ex)
		{
			this.target.UpdateServiceFailed(key, ex);
		}
	}
}
