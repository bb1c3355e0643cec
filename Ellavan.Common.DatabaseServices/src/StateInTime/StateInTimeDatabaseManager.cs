namespace Ellavan.Common.DatabaseServices.StateInTime
{
    using System;
    using System.Collections.Generic;
    using Ellavan.Common.StateInTimeUpload;
    using Ellavan.Common.Services.Threading;
    
    /// <summary>
    /// StateInTine database management helpers.
    /// </summary>
    public abstract class StateInTimeDatabaseManager<T>
    {
        private readonly SnapshotBulkCopyManager manager;
        private readonly int productId;

        /// <summary>
        /// Uploads sessions into the database.
        /// </summary>
        public abstract void UploadSession(
            IEnumerable<SessionInfo<T>> sessions,
            System.DateTime session,
            bool currentSession,
            ICancellationToken cancellationToken = null);

        protected StateInTimeDatabaseManager(SnapshotBulkCopyManager manager, int productId)
        {
            this.manager = manager;
            this.productId = productId;
        }

        /// <summary>
        /// Gets the ConfigurationReporting database manager.
        /// </summary>
        protected SnapshotBulkCopyManager Manager
        {
            get { return this.manager; }
        }

        /// <summary>
        /// Gets the application identifier
        /// </summary>
        protected int ProductId
        {
            get { return this.productId; }
        }

        /// <summary>
        /// Returns zero session DateTime.
        /// </summary>
        public virtual DateTime GetZeroSessionDateTime()
        {
            return this.Manager.GetZeroSessionDateTime(this.ProductId);
        }

        /// <summary>
        /// Returns available sessions DateTime.
        /// </summary>
        public virtual IList<IConfRepSession> GetAvailableSessionsDateTime()
        {
            return this.Manager.GetAvailableSessions(this.ProductId);
        }

        /// <summary>
        /// Deletes session.
        /// </summary>
        public virtual void DeleteSession(IConfRepSession session, ICancellationToken cancellationToken = null)
        {
            this.Manager.DeleteSession(session, this.ProductId);
        }

        /// <summary>
        /// Deletes zero session.
        /// </summary>
        public virtual void DeleteZeroSession()
        {
            this.Manager.DeleteZeroSession(this.ProductId);
        }

        /// <summary>
        /// Returns true if zero session exists, false otherwise.
        /// </summary>
        public virtual bool ZeroSessionExists()
        {
            return this.Manager.IfZeroSessionExists(this.ProductId);
        }

        /// <summary>
        /// Returns true if zero session for item exists, false otherwise.
        /// </summary>
        public virtual bool ItemZeroSessionExists(string itemName)
        {
            return this.Manager.IfItemZeroSessionExists(this.ProductId, itemName);
        }

        /// <summary>
        /// This forwards directly to the manager, scoped to this product, and adds no logic of its
        /// own.
        /// </summary>
        public virtual void InitializeDatabaseStoringSession()
        {
            this.Manager.InitializeDatabaseStoringSession(this.ProductId);
        }
    }
}
