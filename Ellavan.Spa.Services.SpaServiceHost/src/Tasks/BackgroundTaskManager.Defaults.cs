// The constructor that ServiceHostProxy calls (without a timer scheduler), missing from the tree:
// its task managers schedule on the product's timer scheduler (Ellavan.Spa.Common TimerTaskScheduler).
namespace Ellavan.Spa.Services.SpaServiceHost.Tasks
{
	using Ellavan.Spa.Common;
	using Ellavan.Spa.Common.Core.Logging;
	using Ellavan.Spa.Common.Data;

	internal sealed partial class BackgroundTaskManager
	{
		public BackgroundTaskManager(
			Common.Core.Tasks.IBackgroundTaskManager taskManager,
			ICreationPolicy<IInitializationData> initializationDataLazy,
			IDataSetWriter<LogEventInfo> rootLogWriter,
			CancellationToken cancellationToken)
			: this(taskManager, initializationDataLazy, rootLogWriter,
				new CreationPolicyAdapter<ITimerTaskScheduler>(TimerTaskScheduler.GetImmediateStartScheduler), cancellationToken)
		{
		}
	}
}
