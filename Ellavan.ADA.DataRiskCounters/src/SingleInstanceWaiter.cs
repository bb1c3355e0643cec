/*
 * Blocks until the wait handle of every container's SingleInstance has been obtained, with a
 * 24-hour limit across the whole wait. MoveNext returns true when all handles were taken, and
 * false when the limit expires. WaitForLast repeatedly calls WaitAny on the handles still pending
 * and removes each one that is signalled or reported abandoned, until none remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services.Time;
using System.Threading;

internal sealed class SingleInstanceWaiter : SingleInstanceGuard2
{
    public SingleInstanceWaiter(IEnumerable<CommonContainerConfiguration> containerConfigurations)
        : base(containerConfigurations)
    {
    }

    public override bool MoveNext()
    {
        try
        {

            // 24 hours is 86,400,000 ms, which still fits the int the tracker takes.
            var timeout = TimeSpan.FromHours(24);

            WaitForLast(GetSingleInstances(), timeout);
            return true;


        }
        catch (TimeoutException)
        {
            Trace.TraceInformation("Task running is skipped, because another instance is already running. ");
            // A timeout on any pass ends the whole wait with false; reaching this point means some
            // handle was still pending.
            return false;
        }
    }

    private static void WaitForLast(IEnumerable<SingleInstance> instances, TimeSpan timeout)
    {
        var timeoutTracker = new TimeoutTracker((int) timeout.TotalMilliseconds);
        // With no configurations the list is empty, the loop never runs and MoveNext returns true
        // at once.
        var handles = instances.Select(i => i.WaitHandle).ToList();

        while (CollectionHelper.HasItems(handles))
        {
            if (timeoutTracker.IsExpired)
            {
                throw (new TimeoutException("Wait period has expired"));
            }

            // The tracker is started before each wait and paused after it, so only time spent
            // inside WaitAny counts against the limit.
            timeoutTracker.Start();
            int index;

            try
            {
                // The array is rebuilt from the remaining list on each pass, so the index returned
                // by WaitAny matches the position in handles.
                index = WaitHandle.WaitAny(handles.ToArray(), timeoutTracker.RemainingMilliseconds);
                if (index == WaitHandle.WaitTimeout)
                {
                    throw (new TimeoutException("Wait period has expired"));
                }

            }
            catch (AbandonedMutexException aex)
            {
                Trace.TraceWarning("Service instance wasn't released correctly. There is no appropriate service. System may be rebooted incorrectly during upload service operation (or has another exception). Simply operation is continued and lock is retaken.");
                // An abandoned mutex is treated as acquired, and MutexIndex gives the position to
                // remove, so the wait carries on.
                index = aex.MutexIndex;
            }

            timeoutTracker.Pause();
            // Removing the handle leaves the next WaitAny waiting only on the handles still
            // pending. For example, three handles take three passes.
            handles.RemoveAt(index);
        }
    }
}
