/*
 * Declares a cancellation token with a request flag, a throwing check and a wait handle to block
 * on.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Common
{
    using System.Threading;
    
    public interface ICancellationToken
    {
        bool IsCancellationRequested { get; }

        void ThrowIfCancellationRequested();

        WaitHandle WaitHandle { get; }
    }
}
