// The other part of the partial DailyTaskMonitor, missing from the tree: the wait for the tasks still
// listed after a stop (WaitAndClearScheduledTaskList), on 141's TaskUtils.
using System;
using Common.Logging;
using Ellavan.Spa.Common.Collections;
using Ellavan.Spa.Common.Core.Tasks;

internal sealed partial class DailyTaskMonitor
{
    private static void WaitTasksBeCompleted(ReferenceCountWrapperCollection<Ellavan.Spa.Common.Task> taskList, TimeSpan timeout)
    {
        TaskUtils.WaitAllTasks(taskList, timeout, Ellavan.Common.Sit.Cancellation.CancellationToken.None, LogManager.GetLogger<DailyTaskMonitor>());
    }
}
