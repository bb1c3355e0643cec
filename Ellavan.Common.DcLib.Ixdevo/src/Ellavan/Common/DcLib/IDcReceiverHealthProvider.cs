/*
 * Declares a health source that holds a collection of errors and refreshes it through the
 * Begin/End asynchronous pattern, with a pending refresh abortable by its IAsyncResult.
 */
#region Using directives

using Ellavan.AuditCore.Node;
using System;
using System.Collections.Generic;

#endregion


namespace Ellavan.Common.DcLib
{
public interface IDcReceiverHealthProvider<TErrorTarget>
{
    ICollection<ErrorInfo<TErrorTarget>> Errors { get;}
    IAsyncResult BeginRefresh(AsyncCallback cb, object state);
    void EndRefresh(IAsyncResult iar);
    void Abort(IAsyncResult iar);
}

}
