// Missing from the tree; written from its caller (BackgroundTaskManager.SynchronizeTask): one pass of
// the host configuration synchronizer. A failure is written to the synchronization's health log and
// handed on to the synchronize task manager, whose error handler logs it to the service's log
// (BackgroundTaskManager.OnSyncTasksError).
using Common.Logging;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Core.Logging;

namespace Ellavan.Spa.Services.SpaServiceHost.Tasks
{
	internal sealed class SynchronizationTask
	{
		private static readonly ILog Log = LogManager.GetCurrentClassLogger();
		private readonly IHostConfigurationSynchronizer _synchronizer;
		private readonly IHealthDataProvider _healthProvider;
		private readonly CancellationToken _cancellationToken;

		public SynchronizationTask(IHostConfigurationSynchronizer synchronizer, IHealthDataProvider healthProvider, CancellationToken cancellationToken)
		{
			_synchronizer = synchronizer;
			_healthProvider = healthProvider;
			_cancellationToken = cancellationToken;
		}

		public void Execute()
		{
			_cancellationToken.ThrowIfCancellationRequested();
			Log.Debug("Synchronizing the host configuration with the configuration store.");
			try
			{
				_synchronizer.Synchronize();
			}
			catch (System.Exception ex) when (!(ex is System.OperationCanceledException))
			{
				HostLogUtils.LogCommonUnexpectedError(_healthProvider, ex);
				throw;
			}
		}
	}
}
