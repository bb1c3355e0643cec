/*
 * Provider whose value can be refreshed, with a token for cancelling the refresh.
 */
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Provider;

namespace Ellavan.Common.Sit.RefreshableProvider
{
    public interface IRefreshProvider<T> : IProvider<T>
    {
        void Refresh(ICancellationToken cancellationToken);
    }
}
