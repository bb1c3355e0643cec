/*
 * Declares the contract for a receiver that starts, resets its sources, suspends or stops with a
 * completion callback, and reports exceptions tagged as warning or error.
 */
#region Using directives

using System;
using Ellavan.AuditCore.Services;


#endregion


namespace Ellavan.Common.DcLib
{
public enum SeverityLevel
{
    Warning,
    Error
}

public delegate void DcReceiveCommonErrorEventHandler( object sender, SeverityLevel severity, Exception ex );

public interface IDcReceiver
{
    void Start();
    void ResetSources();
    void SuspendAsync(Action cb);
    void StopAsync(Action cb);
    event DcReceiveCommonErrorEventHandler DcReceiveCommonErrorEvent;
}

}
