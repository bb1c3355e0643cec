/*
 * Turns a provider of ICollectorSessionsExtended into a provider of ICollectorSessions by wrapping
 * each value it returns in a new CollectorSessionsAdapter.
 */
using System;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;

namespace Ellavan.Common.Sit.Sessions.CollectorSessions.Adapter
{
    internal class CollectorSessionsProviderAdapter : IProvider<ICollectorSessions>
    {
        private readonly IProvider<ICollectorSessionsExtended> collectorSessionsProvider;


        public CollectorSessionsProviderAdapter(IProvider<ICollectorSessionsExtended> collectorSessionsProvider)
        {
            if (collectorSessionsProvider is null)
                throw new ArgumentNullException(nameof(collectorSessionsProvider));

            this.collectorSessionsProvider = collectorSessionsProvider;
        }


        /// <summary>
        /// Every call creates a new wrapper, and if the inner provider returns null the adapter
        /// constructor throws ArgumentNullException.
        /// </summary>
        public ICollectorSessions Get()
            => Adapt(this.collectorSessionsProvider.Get());


        private static ICollectorSessions Adapt(ICollectorSessionsExtended collectorSessionsExtended)
            => new CollectorSessionsAdapter(collectorSessionsExtended);
    }
}
