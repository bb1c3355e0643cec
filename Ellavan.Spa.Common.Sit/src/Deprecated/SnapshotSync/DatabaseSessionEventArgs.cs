namespace Ellavan.Spa.Common.Sit.Deprecated.SnapshotSync
{
    using System;
    using Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration;

    /// <summary>
    /// Represents an event arguments for session in SIT database.
    /// </summary>
    public class DatabaseSessionEventArgs : EventArgs
    {
        private readonly System.Guid containerId;
        private readonly StateInTimeSessionInfo session;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseSessionEventArgs"/> class.
        /// </summary>
        public DatabaseSessionEventArgs(Guid containerId, StateInTimeSessionInfo session)
        {
            // Both values are stored as given; session is not checked for null.
            this.containerId = containerId;
            this.session = session;
        }

        /// <summary>
        /// Gets state in time session.
        /// </summary>
        public StateInTimeSessionInfo Session => this.session;

        /// <summary>
        /// Gets container id.
        /// </summary>
        public Guid ContainerId => this.containerId;
    }
}
