/*
 * Declares a cancellation flag that can be set with Cancel, cleared with Reset, and polled.
 */
namespace Ellavan.CommonAPI.Interfaces
{
    public interface ICancellationSource
    {
        void Cancel();
        void Reset();
        bool IsCancellationRequested { get; }
    }
}
