/*
 * Exposes the zero session of an extended container through a provider of its own. Each Get asks
 * the wrapped provider for a container and returns that container's ZeroSession, caching nothing
 * here.
 */
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions.Session.Zero;

namespace Ellavan.Common.Sit.Sessions.ContainerSessions.Extended.Adapter
{
    /// <summary>
    /// Represents a provider adapter.
    /// </summary>
    internal class ZeroSessionProviderAdapter : IProvider<IZeroSession>
    {
        private readonly IProvider<IContainerSessionsExtended> containerSessionsProvider;

        public ZeroSessionProviderAdapter(IProvider<IContainerSessionsExtended> containerSessionsProvider)
        {
            this.containerSessionsProvider = Throw.IfNullElseReturn(containerSessionsProvider, nameof(containerSessionsProvider));
        }

        public IZeroSession Get() => containerSessionsProvider.Get().ZeroSession;
    }
}
