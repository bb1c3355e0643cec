/*
 * Schedules a periodic synchronization task from a start time with its period supplied by a
 * delegate, runs one task on demand with a handle-exception flag, and waits for running tasks;
 * each call takes a cancellation token.
 */
using System;
using System.Threading;

namespace Ellavan.Spa.Common.Core.Tasks
{
    public interface ISynchronizeTaskManager
    {		
        void SchedulePeriodicTask(TimeSpan startTime, SynchronizeTaskParameters parameters, Func<TimeSpan> period, CancellationToken cancellationToken);
        bool TryRunTask(SynchronizeTaskParameters parameters, Boolean handleException, CancellationToken cancellationToken);
        bool WaitAllRunningTasks(TimeSpan timeout, CancellationToken cancellationToken);
    }
}
