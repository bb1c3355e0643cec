/*
 * Cancellation contract: poll a flag, throw on request, or wait on a WaitHandle.
 */
using System.Threading;

namespace Ellavan.Common.SitLib.Utils
{
    public interface ICancellationToken
    {
        bool IsCancellationRequested { get; }
        void ThrowIfCancellationRequested();
        WaitHandle WaitHandle { get; }
    }
}
