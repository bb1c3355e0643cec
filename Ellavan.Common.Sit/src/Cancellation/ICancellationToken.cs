/*
 * Cancellation signal a worker reads: a flag, a wait handle, or a throwing check.
 */
using System.Threading;

namespace Ellavan.Common.Sit.Cancellation
{
    public interface ICancellationToken
    {
        bool IsCancellationRequested { get; }

        WaitHandle WaitHandle { get; }

        void ThrowIfCancellationRequested();
    }
}
