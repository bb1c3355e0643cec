// The other half of the partial ChangeSummaryReportTaskManager, missing from the tree: the stop its
// base class (141 BackgroundTaskManager.Stop, called from DisposeCore) requires, the periodic
// synchronize run that ScheduleSynchronizeTask hands its task manager, and the manager's token in
// the form its task managers take (141's base holds the framework's token).
using System;
using System.Diagnostics;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Tasks;

internal sealed partial class ChangeSummaryReportTaskManager
{
    private new CancellationToken CancellationToken => new CancellationToken(base.CancellationToken);

    /// <summary>
    /// Scheduled runs are removed first so none starts again, then the running ones are awaited,
    /// all within the one timeout.
    /// </summary>
    protected override void StopTaskCore(TimeSpan timeout)
    {
        initManager.RemoveScheduledTask();
        initializationTaskManager.RemoveScheduledTasks();
        synchronizeTaskManager.RemoveScheduledTask();
        defaultDataCollectionTaskManager.RemoveScheduledTask();

        var watch = Stopwatch.StartNew();
        Func<TimeSpan> remaining = () => watch.Elapsed < timeout ? timeout - watch.Elapsed : TimeSpan.Zero;
        bool stopped = initManager.WaitAllTasks(remaining())
            & initializationTaskManager.WaitAllTasks(remaining())
            & synchronizeTaskManager.WaitAllTasks(remaining())
            & defaultDataCollectionTaskManager.WaitAllTasks(remaining());
        if (!stopped)
        {
            Log.WarnFormat("Tasks of {0} still running after {1}", siteUrl, timeout);
        }
    }

    /// <summary>
    /// One periodic synchronize run (its health provider, and so the instance configuration, is
    /// built by the task manager first): marked running, the collection job run, and the result
    /// recorded even when the job throws.
    /// </summary>
    private void RunSynchronizationTask(HealthProviderProxy healthProvider, bool isForced, bool isSummaryReport,
        Reference<bool> handleException, CancellationToken cancellationToken)
    {
        SynchronizeTaskManagerOnTaskStarting(healthProvider);
        try
        {
            SynchronizeTaskManagerOnTaskStarting(healthProvider, isForced, isSummaryReport, handleException, cancellationToken);
        }
        finally
        {
            ProcessSynchronizationResult(healthProvider, cancellationToken);
        }
    }
}
