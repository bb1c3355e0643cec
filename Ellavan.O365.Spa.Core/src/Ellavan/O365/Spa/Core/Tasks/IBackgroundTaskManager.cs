using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Tasks;
// The default data collection task is Running or Completed: 141's status, not the scheduler task's.
// Disposable: 170's service host owns and disposes the manager it is handed (SetHostResource).
using TaskStatus = Ellavan.Spa.Common.Core.Tasks.TaskStatus;
using System;

namespace Ellavan.O365.Spa.Core.Tasks
{
    public interface IBackgroundTaskManager<in TDefaultDataCollectionContext, out TStatusContext>
        : Ellavan.Spa.Common.Core.Tasks.IBackgroundTaskManager, IDisposable
    {
        /// <summary>
        /// The returned wrapper is reference counted; each holder must release it so the task can
        /// be disposed.
        /// </summary>
        ReferenceCountWrapper<Task> ScheduleDefaultDataCollectionTask(TimeSpan timeout, TDefaultDataCollectionContext context, CancellationToken cancellationToken);

        /// <summary>
        /// Null when no default collection task has been scheduled.
        /// </summary>
        TaskStatus? GetDefaultDataCollectionTaskStatus();

        TStatusContext GetCurrentStatus();
    }
}
