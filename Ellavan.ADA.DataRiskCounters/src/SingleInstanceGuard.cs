/*
 * Provides a cursor step that checks, without waiting, whether every single-instance handle from
 * the base class can be acquired. If any handle is held elsewhere, the step traces it and returns
 * false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.Common.Services.Threading;

internal sealed class SingleInstanceGuard : SingleInstanceGuard2
{
    public SingleInstanceGuard(IEnumerable<Ellavan.AuditCoreHelpers.ConfigurationDataModel.CommonContainerConfiguration> containerConfigurations)
        : base(containerConfigurations)
    {
    }

    public override bool MoveNext()
    {
        try
        {
            var instances = GetSingleInstances();

            WaitForObjects(instances);

            return true;
        }
        catch (TimeoutException)
        {
            Trace.TraceInformation(
                "Another instance of Data Risk Counters or moving of Integration Data is running. Throwing message to report.");
            return false;
        }
    }

    private static void WaitForObjects(IEnumerable<SingleInstance> instances)
    {
        var events = instances.Select(kvp => kvp.WaitHandle).ToList();

        // Each pass polls the remaining handles and removes the one that was signaled, until none
        // remain.
        while (CollectionHelper.HasItems(events))
        {
            var index = 0;
            try
            {
                // With a zero timeout, WaitAny returns WaitTimeout at once when no handle is
                // signaled, and that result is turned into the TimeoutException caught by
                // MoveNext.
                index = WaitHandle.WaitAny(events.ToArray(), 0);

                if (index == WaitHandle.WaitTimeout)
                    throw new TimeoutException(ResourceStrings.GetString(761929704));
            }
            catch (AbandonedMutexException ex)
            {
                Trace.TraceWarning("Abondoned instance detected. Evaluating...");
                // An abandoned mutex counts as acquired, and the index taken from the exception is
                // removed just like a normal signal.
                index = ex.MutexIndex;
            }

            events.RemoveAt(index);
        }
    }
}
