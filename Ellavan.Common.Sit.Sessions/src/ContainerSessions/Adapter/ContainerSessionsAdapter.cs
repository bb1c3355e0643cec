/*
 * Presents an IContainerSessionsExtended through the narrower IContainerSessions interface,
 * forwarding every member unchanged.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Extended;
using Ellavan.Common.Sit.Sessions.Session.Historical;

namespace Ellavan.Common.Sit.Sessions.ContainerSessions.Adapter
{
    internal class ContainerSessionsAdapter : IContainerSessions
    {
        private readonly IContainerSessionsExtended _containerSessions;

        public ContainerSessionsAdapter(IContainerSessionsExtended containerSessions)
        {
            // A null source fails here at construction rather than on the first forwarded call.
            if (containerSessions == null)
            {
                throw new ArgumentNullException(nameof(containerSessions));
            }

            _containerSessions = containerSessions;
        }

        /// <summary>
        /// Returns whatever the extended object's Items returns, with no copying or filtering here.
        /// </summary>
        public IDictionary<SessionKey, IHistoricalSession> Items => _containerSessions.Items;

        public IHistoricalSession Create(SessionKey key)
        {
            return _containerSessions.Create(key);
        }

        public void Delete(SessionKey key)
        {
            _containerSessions.Delete(key);
        }
    }
}
