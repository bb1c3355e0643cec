/*
 * Declares a disposable cancellation source that exposes its token, a request flag and a Cancel
 * method.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Common
{
    using System;

    public interface ICancellationTokenSource : IDisposable
    {
        bool IsCancellationRequested { get; }

        ICancellationToken Token { get; }

        void Cancel();
    }
}
