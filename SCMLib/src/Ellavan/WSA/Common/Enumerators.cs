/*
 * Cancellation contracts: a token to poll, wait on or throw from, a disposable source that issues
 * and cancels it, and a token linked to a parent.
 */
using System;
namespace Ellavan.WSA.Common {
    public interface ICancellationToken {
        System.Threading.WaitHandle WaitHandle { get; }
        bool IsCancellationRequested { get; }
        void ThrowIfCancellationRequested();
    }

    public interface ICancellationTokenSource : IDisposable {
        bool IsCancellationRequested { get; }
        ICancellationToken Token { get; }
        void Cancel();
    }

    public interface INestedCancellationToken : ICancellationToken {
        ICancellationToken Parent { get; }
    }
}
