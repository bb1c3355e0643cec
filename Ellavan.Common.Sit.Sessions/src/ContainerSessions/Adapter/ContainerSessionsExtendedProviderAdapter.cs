/*
 * Supplies the container sessions for one fixed key by asking a collector sessions provider,
 * reusing an existing entry or creating one when the key is absent.
 */
using System;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Extended;

namespace Ellavan.Common.Sit.Sessions.ContainerSessions.Adapter
{
    internal class ContainerSessionsExtendedProviderAdapter : IProvider<IContainerSessionsExtended>
    {
        private readonly ContainerKey _key;
        private readonly IProvider<ICollectorSessionsExtended> _providerCollectorSessions;

        public ContainerSessionsExtendedProviderAdapter(ContainerKey key,
            IProvider<ICollectorSessionsExtended> providerCollectorSessions)
        {
            if (providerCollectorSessions == null)
            {
                throw new ArgumentNullException(nameof(providerCollectorSessions));
            }

            _key = key;
            _providerCollectorSessions = providerCollectorSessions;
        }

        public IContainerSessionsExtended Get()
        {
            // The collector is fetched anew on each Get. Items is read up to twice; with the
            // folder-based collector each read rescans disk and builds new objects, so the result
            // comes from the second read.
            var collectorSessions = _providerCollectorSessions.Get();
            return !collectorSessions.Items.ContainsKey(_key)
                ? collectorSessions.Create(_key)
                : collectorSessions.Items[_key];
        }
    }
}
