/*
 * Owner side of cancellation: it triggers Cancel, hands out its token and is disposable.
 */
using System;

namespace Ellavan.Common.Sit.Cancellation
{
    public interface ICancellationTokenSource : IDisposable
    {
        bool IsCancellationRequested { get; }

        ICancellationToken Token { get; }

        void Cancel();
    }
}
