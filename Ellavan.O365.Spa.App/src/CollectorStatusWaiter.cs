/*
 * Runs a CollectorStatusJob synchronously and turns its result into a CollectorStatus, optionally
 * cut short by a stop handle. GetStatus and CalculateStatus both go through MonitorServicesStatus
 * and differ only in the flags passed to the job. The wait in WaitAny uses the interval from
 * GetTimeout, and each time it elapses without a signal it raises the handlers added with
 * AddCompleted, so they act as a periodic callback during a long wait. A null interval means an
 * infinite wait, and then no handler is ever raised. Handlers are added and removed without a lock
 * through compare-exchange, so other threads can change them while a wait runs.
 */
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using System;
using System.Threading;

internal sealed class CollectorStatusWaiter : ICollectorStatusProvider
{
    private readonly String _instanceId;
    private readonly IConfigServer _configServer;
    private readonly IConfigSubscriptionsMgr _subscriptionsMgr;
    private readonly WaitHandle _stopEvent;

    private TimeSpan? _serviceMonitorInterval;

    private EventHandler _stashedEvent;

    private bool _forceMonitorServicesStatus;

    public CollectorStatusWaiter(IConfigServer configServer, IConfigSubscriptionsMgr subscriptionsMgr, String instanceId, WaitHandle stopEvent)
    {
        _configServer = configServer;
        _subscriptionsMgr = subscriptionsMgr;
        _instanceId = instanceId;
        _stopEvent = stopEvent;

        // A new waiter starts with an infinite wait and the completed flag false.
        SetTimeout(null);
        SetCompleted(false);
    }

    public TimeSpan? GetTimeout()
    {
        return _serviceMonitorInterval;
    }

    public void SetTimeout(TimeSpan? value)
    {
        _serviceMonitorInterval = value;
    }

    public void AddCompleted(EventHandler handler)
    {
        EventHandler previousStashedEvent, stashedEvent = _stashedEvent;
        // Optimistic retry: combine with the snapshot and publish only if the field still holds
        // that snapshot; if another thread changed it meanwhile, CompareExchange returns the new
        // value and the loop retries from it.
        do
        {
            previousStashedEvent = stashedEvent;
            var newStashedEvent = (EventHandler)Delegate.Combine(previousStashedEvent, handler);
            stashedEvent = Interlocked.CompareExchange(ref _stashedEvent, newStashedEvent, previousStashedEvent);
        } while (stashedEvent != previousStashedEvent);
    }

    public void RemoveCompleted(EventHandler handler)
    {
        EventHandler previousStashedEvent, stashedEvent = _stashedEvent;
        // Same retry pattern as AddCompleted, so a removal is never lost to a concurrent add.
        do
        {
            previousStashedEvent = stashedEvent;
            var newStashedEvent = (EventHandler)Delegate.Remove(previousStashedEvent, handler);
            stashedEvent = Interlocked.CompareExchange(ref _stashedEvent, newStashedEvent, previousStashedEvent);
        } while (stashedEvent != previousStashedEvent);
    }

    public bool GetCompleted()
    {
        return _forceMonitorServicesStatus;
    }

    public void SetCompleted(bool value)
    {
        _forceMonitorServicesStatus = value;
    }

    private void RaiseStashedEvent(EventArgs args)
    {
        // Reading the field once into a local means a handler removed by another thread between
        // the null check and the call cannot cause a null invocation.
        var handler = _stashedEvent;
        if (handler != null)
            handler(this, args);
    }

    public CollectorStatus GetStatus(bool isDailyTask)
    {
        // Forces service monitoring and passes the daily-task flag through; this is not a
        // status-calculation run.
        return MonitorServicesStatus(true, false, isDailyTask);
    }

    public CollectorStatus CalculateStatus()
    {
        // Marks the job as a status-calculation run, without forced monitoring and outside a daily
        // task.
        return MonitorServicesStatus(false, true, false);
    }

    // ICollectorStatusProvider and the launcher name the status calculation so.
    public CollectorStatus GetCurrentStatus() => CalculateStatus();

    private CollectorStatus MonitorServicesStatus(bool isForceMonitorServicesStatus, bool isCalculateStatusTask, bool isDailyTask)
    {
        using (var job = new CollectorStatusJob(_configServer,
                                                _subscriptionsMgr,
                                                _instanceId,
                                                isForceMonitorServicesStatus,
                                                isCalculateStatusTask,
                                                isDailyTask))
        {
            var operation = job.Start();

            WaitHandle[] waitHandles;
            if (_stopEvent != null)
            {
                // The stop handle is placed at index 1, so a WaitAny result of 1 always means the
                // stop was signalled, never that the job completed.
                waitHandles = new WaitHandle[] { operation.GetAsyncResult().CompletedEvent, _stopEvent };
            }
            else
            {
                waitHandles = new WaitHandle[] { operation.GetAsyncResult().CompletedEvent };
            }

            // On stop, the job is asked to stop and then awaited, so it is not disposed while
            // still running; only after that does the caller get OperationCanceledException.
            if (WaitAny(waitHandles) == 1)
            {
                operation.Stop();
                // This second wait also goes through the timeout loop, so the registered handlers
                // keep firing while the job winds down.
                WaitAny(new WaitHandle[] { operation.GetAsyncResult().CompletedEvent });
                throw new OperationCanceledException();
            }

            // Reached only when index 0, the job's completion handle, was signalled.
            return new CollectorStatus(operation.GetAsyncResult().Result);
        }
    }

    private int WaitAny(WaitHandle[] waitHandles)
    {
        while (true)
        {
            var interval = GetTimeout();
            // For example, an interval of 30 seconds becomes 30000 ms; a null interval becomes
            // Timeout.Infinite, so WaitAny never times out.
            var timeout = interval.HasValue ? (int)interval.Value.TotalMilliseconds : Timeout.Infinite;

            var index = WaitHandle.WaitAny(waitHandles, timeout);
            if (index != WaitHandle.WaitTimeout)
                return index;

            // The interval is read again on every pass, so a handler that calls SetTimeout changes
            // the length of the next wait.
            RaiseStashedEvent(EventArgs.Empty);
        }
    }
}
