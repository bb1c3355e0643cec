/*
 * Declares a status update mode and a disposable waiter that returns a CompletionCode, given a
 * wait limit and a poll interval.
 */
using System;


namespace Ellavan.O365.Teams.Common.Status
{
    public enum UpdateStatusMode
    {
        Always = 0,
        IfActive = 1
    }

    public interface IStatusWaiter : IDisposable
    {
        CompletionCode CompletionCode { get; }

        CompletionCode Wait(TimeSpan wait, TimeSpan pollInterval);        
    }
}
