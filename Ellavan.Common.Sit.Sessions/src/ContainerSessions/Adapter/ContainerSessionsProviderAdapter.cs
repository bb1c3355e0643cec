/*
 * Applies the same get-or-create lookup as the extended provider adapter, but over
 * ICollectorSessions and IContainerSessions for one fixed key.
 */
using System;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions.CollectorSessions;

namespace Ellavan.Common.Sit.Sessions.ContainerSessions.Adapter
{
    internal class ContainerSessionsProviderAdapter : IProvider<IContainerSessions>
    {
        private readonly ContainerKey _key;
        private readonly IProvider<ICollectorSessions> _providerCollectorSessions;

        public ContainerSessionsProviderAdapter(ContainerKey key,
            IProvider<ICollectorSessions> providerCollectorSessions)
        {
            if (providerCollectorSessions == null)
            {
                throw new ArgumentNullException(nameof(providerCollectorSessions));
            }

            _key = key;
            _providerCollectorSessions = providerCollectorSessions;
        }

        public IContainerSessions Get()
        {
            var collectorSessions = _providerCollectorSessions.Get();
            // When the key is missing, Create supplies a new entry; otherwise the indexer returns
            // the existing one. Nothing is kept here, so each Get repeats the lookup on a freshly
            // fetched collector.
            return !collectorSessions.Items.ContainsKey(_key)
                ? collectorSessions.Create(_key)
                : collectorSessions.Items[_key];
        }
    }
}
