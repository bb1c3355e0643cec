/*
 * Event data for an uploaded or deleted session, pairing the container id with session info whose
 * identifier is generated fresh for each event.
 */
using Ellavan.Common.SitLib.Management.Configuration;
using System;

namespace Ellavan.Common.SitLib.Management.Database
{
    public class DatabaseSessionEventArgs : EventArgs
    {
        private readonly StateInTimeSessionInfo session;
        private readonly Guid containerId;

        public DatabaseSessionEventArgs(Guid containerId, StateInTimeSessionInfo session)
        {
            this.containerId = containerId;
            this.session = session;
        }

        public StateInTimeSessionInfo Session => session;

        public Guid ContainerId => containerId;
    }
}
