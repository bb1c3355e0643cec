/*
 * Exposes an ICollectorSessions view over an ICollectorSessionsExtended object by forwarding each
 * call to it. Items builds a new dictionary on every read and wraps each extended container in its
 * own ContainerSessionsAdapter, so adding or removing entries in the returned dictionary does not
 * change the wrapped collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Adapter;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Extended;

namespace Ellavan.Common.Sit.Sessions.CollectorSessions.Adapter
{
    internal class CollectorSessionsAdapter : ICollectorSessions
    {
        private readonly ICollectorSessionsExtended collectorSessionsExtended;


        public CollectorSessionsAdapter(ICollectorSessionsExtended collectorSessionsExtended)
        {
            if (collectorSessionsExtended is null)
                throw new ArgumentNullException(nameof(collectorSessionsExtended));

            this.collectorSessionsExtended = collectorSessionsExtended;
        }


        /// <summary>
        /// Each read copies the inner Items and creates new adapters for every value, so two reads
        /// never return the same wrapper instances.
        /// </summary>
        public IDictionary<ContainerKey, IContainerSessions> Items =>
            this.collectorSessionsExtended.Items
                .ToDictionary(x => x.Key, x => ContainerSessionsAdapter(x.Value));


        /// <summary>
        /// The extended result is returned without an adapter, which compiles only because
        /// IContainerSessionsExtended is assignable to IContainerSessions.
        /// </summary>
        public IContainerSessions Create(ContainerKey key)
            => this.collectorSessionsExtended.Create(key);

        public void Delete(ContainerKey key)
            => this.collectorSessionsExtended.Delete(key);


        public void ThrowIfNotAvailable()
            => this.collectorSessionsExtended.ThrowIfNotAvailable();

        private static IContainerSessions ContainerSessionsAdapter(
            IContainerSessionsExtended containerSessionsExtended)
            => new ContainerSessionsAdapter(containerSessionsExtended);
    }
}
