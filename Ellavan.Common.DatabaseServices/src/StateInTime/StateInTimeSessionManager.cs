/*
 * Wraps session queries and deletions on a DatabaseOperator for one container. Each call passes
 * the container name, product id and container id taken from the metadata given at construction.
 * Derived classes add the upload logic through UploadSession. A zero session counts as present
 * either when its date is not DateTime.MinValue or when its id is not -1, depending on which
 * method checks.
 */
using System;
using System.Collections.Generic;

using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;

namespace Ellavan.Common.DatabaseServices.StateInTime
{
    public abstract class StateInTimeSessionManager<T>
    {
        private readonly DatabaseOperator dbOperator;
        private readonly StateInTimeMetadata metadata;

        protected StateInTimeSessionManager(DatabaseOperator dbOperator, StateInTimeMetadata metadata)
        {
            this.dbOperator = dbOperator;
            this.metadata = metadata;
        }

        #region Properties

        protected DatabaseOperator DatabaseOperator
        {
            get { return dbOperator; }
        }

        private StateInTimeMetadata Metadata
        {
            get { return this.metadata; }
        }

        #endregion

        #region Operations

        public virtual DateTime GetZeroSessionDateTime()
        {
            return
                DatabaseOperator.GetZeroSessionDateTime(
                    this.Metadata.ContainerName, this.Metadata.ProductId, this.Metadata.ContainerId);
        }

        public virtual IList<IConfRepSession> GetAvailableSessionsDateTime()
        {
            return
                DatabaseOperator.GetAvailableSessions(
                    this.Metadata.ContainerName, this.Metadata.ProductId, this.Metadata.ContainerId);
        }

        public virtual void DeleteSession(IConfRepSession session, ICancellationToken cancellationToken = null)
        {
            DatabaseOperator.DeleteSession(
                session, false,
                this.Metadata.ContainerName, this.Metadata.ProductId, this.Metadata.ContainerId);
        }

        public virtual void DeleteZeroSession()
        {
            DatabaseOperator.DeleteZeroSession(
                this.Metadata.ContainerName, this.Metadata.ProductId, this.Metadata.ContainerId);
        }

        /// <summary>
        /// A zero session date equal to DateTime.MinValue counts as no zero session, so this
        /// matches GetZeroSessionDateTime's result against that value.
        /// </summary>
        public virtual bool ZeroSessionExists()
        {
            return DatabaseOperator.GetZeroSessionDateTime(
                this.Metadata.ContainerName, this.Metadata.ProductId, this.Metadata.ContainerId) != DateTime.MinValue;
        }

        /// <summary>
        /// Returns true only when a zero session id other than -1 is found and GetItem then reports
        /// the item in that session. Any exception from either call is swallowed and gives false.
        /// </summary>
        public virtual bool ItemZeroSessionExists(string itemName)
        {
            var zeroSessionId = -1;
            bool isZeroSessionExisted = false;
            try
            {
                zeroSessionId = DatabaseOperator.GetZeroSessionId(this.Metadata.ContainerName,
                    this.Metadata.ProductId, this.Metadata.ContainerId);
                if (zeroSessionId != -1)
                {
                    int itemId;
                    // Only GetItem's boolean result is used; the item id it returns is discarded.
                    isZeroSessionExisted = DatabaseOperator.GetItem(itemName, zeroSessionId, out itemId);
                }
            }
            catch
            {
                isZeroSessionExisted = false;
            }
            return isZeroSessionExisted;

        }

        /// <summary>
        /// Implementations receive the session entries, the session time and whether that session
        /// is the current one.
        /// </summary>
        public abstract void UploadSession(IEnumerable<SessionInfo<T>> sessions, DateTime session, bool currentSession,
            ICancellationToken cancellationToken = null);

        #endregion
    }
}
