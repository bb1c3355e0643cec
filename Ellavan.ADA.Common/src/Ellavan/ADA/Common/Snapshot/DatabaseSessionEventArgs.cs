using Ellavan.ADA.StorageAuditConfiguration;
using System;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// EventArgs for available session events.
    /// </summary>
    public class DatabaseSessionEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseSessionEventArgs"/> class.
        /// </summary>
        /// <param name="containerId">The container id.</param>
        /// <param name="session">The session.</param>
        public DatabaseSessionEventArgs(Guid containerId, StateInTimeSessionInfo session)
        {
            // Both values are set once here and exposed as get-only properties.
            ContainerId = containerId;
            Session = session;
        }

        /// <summary>
        /// Gets the session.
        /// </summary>
        public StateInTimeSessionInfo Session { get; }

        /// <summary>
        /// Gets the container id.
        /// </summary>
        public Guid ContainerId { get; }
    }
}
