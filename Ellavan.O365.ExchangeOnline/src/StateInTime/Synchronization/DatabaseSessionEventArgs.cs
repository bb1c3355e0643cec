/*
 * Carries a container id and a state-in-time session in read-only properties, as the data type of
 * AuditDatabaseSnapshotService's session uploaded and deleted events.
 */
using System;

namespace Ellavan.O365.ExchangeOnline.StateInTime.Synchronization
{
    public class DatabaseSessionEventArgs : EventArgs
    {
        private readonly StateInTimeSessionInfo _session;

        private readonly Guid _containerId;

        public DatabaseSessionEventArgs(Guid containerId, StateInTimeSessionInfo session)
        {
            _containerId = containerId;
            _session = session;
        }

        public StateInTimeSessionInfo Session
        {
            get { return _session; }
        }

        public Guid ContainerId
        {
            get { return _containerId; }
        }
    }
}
