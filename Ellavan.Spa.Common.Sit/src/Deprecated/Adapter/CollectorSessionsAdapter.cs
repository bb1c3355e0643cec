/*
 * Lists snapshot times for a container, taken from collector sessions fetched through a provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces;
using Ellavan.Spa.Common.Sit.Deprecated.SnapshotSync;

namespace Ellavan.Spa.Common.Sit.Deprecated.Adapter
{
    class CollectorSessionsAdapter : ILongTermArchiveSnapshotReader
    {
        #region Fields

        private readonly IProvider<ICollectorSessions> _collectorSessions;

        #endregion

        #region Constructor

        public CollectorSessionsAdapter(IProvider<ICollectorSessions> sessions)
        {
            if (sessions == null)
            {
                throw new ArgumentNullException(nameof(sessions));
            }

            _collectorSessions = sessions;
        }

        #endregion

        #region ILongTermArchiveSnapshotReader

        public IEnumerable<DateTime> ReadSnapshots(IContainerConfiguration container)
        {
            // Fetches the sessions from the provider on every call and looks up the container by
            // its Id. It returns that entry's date keys; when the lookup yields null, an empty
            // sequence is returned instead of null.
            return (_collectorSessions.Get().Items.TryGetValue(container.Id))?.Items.Keys ?? Enumerable.Empty<DateTime>();
        }

        #endregion
    }
}
