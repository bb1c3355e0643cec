// Missing from the tree; written from its caller (BackgroundTaskManager) and the sets it hands in:
// the default data collection task manager of the host, one container's task at a time (the lock
// of the base manager). A container whose task runs is in the triggered set (TaskService reports it
// as running); a container whose task is refused while another runs goes to the disabled set, from
// which BackgroundTaskManager schedules it again after each synchronization.
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Tasks;

namespace Ellavan.Spa.Services.SpaServiceHost.Tasks
{
	internal sealed class HostDefaultDataCollectionTaskManager : DefaultDataCollectionTaskManager<string>
	{
		private readonly ConcurrentSet<string> _triggeredContainerIds;
		private readonly ConcurrentSet<string> _disabledContainerIds;

		/// <summary>
		/// The items set (the items whose collection completed) is kept by TaskService; it is taken
		/// here as the caller hands it and not changed.
		/// </summary>
		public HostDefaultDataCollectionTaskManager(ConcurrentSet<string> triggeredContainerIds, ConcurrentSet<string> disabledContainerIds,
			ConcurrentSet<HostItemKey> completedItems, ICreationPolicy<ITimerTaskScheduler> timerFactory, IThreadingModel threadingModel,
			ISynchronizeTaskManager syncTaskManager, ILog logger)
			: base(timerFactory, threadingModel, syncTaskManager, logger, new CasLock())
		{
			_triggeredContainerIds = triggeredContainerIds;
			_disabledContainerIds = disabledContainerIds;
		}

		protected override bool TryLockCore(DefaultDataCollectionTaskParameters<string> context)
		{
			if (!base.TryLockCore(context))
			{
				_disabledContainerIds.Add(context.Context);
				return false;
			}

			_triggeredContainerIds.Add(context.Context);
			_disabledContainerIds.Remove(context.Context);
			return true;
		}

		protected override void UnlockCore(DefaultDataCollectionTaskParameters<string> context)
		{
			_triggeredContainerIds.Remove(context.Context);
			base.UnlockCore(context);
		}
	}
}
