// The stop that ConfigurationSyncHost's base class (141 BackgroundTaskManager.Stop, called from
// DisposeInternal and the host's shutdown) requires; it was missing from the tree.
using System;
using System.Diagnostics;

internal sealed partial class ConfigurationSyncHost
{
    /// <summary>
    /// Scheduled runs are removed first so none starts again, the daily monitor is stopped, then
    /// the running tasks are awaited, all within the one timeout.
    /// </summary>
    protected override void StopTaskCore(TimeSpan timeout)
    {
        m_TimeoutTaskManager.RemoveScheduledTask();
        m_ErrorTimeoutTaskManager.RemoveScheduledTask();
        m_SynchronizeTaskManager.RemoveScheduledTask();
        m_DefaultDataCollectionTaskManager.RemoveScheduledTask();
        m_ScheduledTaskManager.RemoveScheduledTasks();

        var watch = Stopwatch.StartNew();
        Func<TimeSpan> remaining = () => watch.Elapsed < timeout ? timeout - watch.Elapsed : TimeSpan.Zero;
        m_DailyTaskMonitor?.Stop(remaining());
        bool stopped = m_TimeoutTaskManager.WaitAllTasks(remaining())
            & m_ErrorTimeoutTaskManager.WaitAllTasks(remaining())
            & m_SynchronizeTaskManager.WaitAllTasks(remaining())
            & m_DefaultDataCollectionTaskManager.WaitAllTasks(remaining())
            & m_ScheduledTaskManager.WaitAllTasks(remaining());
        if (!stopped)
        {
            Logger.WarnFormat("Background tasks still running after {0}", timeout);
        }
    }
}
