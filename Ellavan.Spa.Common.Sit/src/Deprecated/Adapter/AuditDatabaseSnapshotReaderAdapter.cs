/*
 * Exposes a historical-sessions uploader for one container through the older audit snapshot reader
 * interface. Status, date and session-list reads pass straight to the uploader. Upload and delete
 * first convert the cancellation token into a System.Threading token, then call the uploader, and
 * finally raise the matching event with this adapter's container id and the session time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ellavan.Spa.Common.Database;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces;
using Ellavan.Spa.Common.Sit.Deprecated.SnapshotSync;
using Ellavan.Spa.Common.Sit.Deprecated.StaticReports;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration;

namespace Ellavan.Spa.Common.Sit.Deprecated.Adapter
{
    class AuditDatabaseSnapshotReaderAdapter : IAuditDatabaseSnapshotReader
    {
        /// <summary>
        /// Carried on every DatabaseSessionEventArgs raised by this adapter; the constructor does
        /// not check it.
        /// </summary>
        private readonly Guid containerId;

        private readonly UI.IHistoricalSessionsUploader mArchiveSnapshotUploader;

        #region Events

        public event EventHandler<DatabaseSessionEventArgs> DatabaseSessionDeleted;

        public event EventHandler<DatabaseSessionEventArgs> DatabaseSessionUploaded;

        #endregion

        #region Constructor

        public AuditDatabaseSnapshotReaderAdapter(UI.IHistoricalSessionsUploader longTermArchiveSnapshotUploader, Guid containerId)
        {
            if (longTermArchiveSnapshotUploader == null)
            {
                throw new ArgumentNullException(nameof(longTermArchiveSnapshotUploader));
            }

            this.mArchiveSnapshotUploader = longTermArchiveSnapshotUploader;
            this.containerId = containerId;
        }

        #endregion

        #region IAuditDatabaseSnapshotReader

        public Database.ZeroSessionUploadStatus ZeroSessionUploadStatus
        {
            get { return mArchiveSnapshotUploader.GetZeroSessionStatus(); }
        }

        public DateTime ZeroSessionDateTime
        {
            get { return mArchiveSnapshotUploader.GetZeroSessionDateTime(); }
        }

        public IEnumerable<DateTime> ReadItemDatabaseSessions(IContainerConfiguration container)
        {
            return mArchiveSnapshotUploader.GetExistingHistoricalSessions();
        }

        public void UploadContainerDatabaseSession(IContainerConfiguration container, ILongTermArchiveSnapshotReader archiveSnapshotReader, DateTime dateTime, 
            IBulkInitiator bulkInitiator, ICancellationToken cancellationToken, out bool sessionCreated)
        {
            // The token is converted before uploading, so a token of the wrong type throws
            // ArgumentException and nothing is uploaded or announced.
            mArchiveSnapshotUploader.UploadHistoricalSession(dateTime, ConvertCancellationToken(cancellationToken), out sessionCreated);

            // Copying the delegate to a local before the null check stops a subscriber that leaves
            // in between from causing a null call. The event fires only if the upload returned
            // without throwing, and it fires whatever sessionCreated holds.
            var handler = DatabaseSessionUploaded;
            handler?.Invoke(this, CreateDatabaseSessionEventArgs(containerId, dateTime));
        }

        public void DeleteContainerDatabaseSession(IContainerConfiguration container, DateTime dateTime, ICancellationToken cancellationToken)
        {
            // As with upload, the Deleted event is raised only after the uploader's delete call
            // returns normally.
            mArchiveSnapshotUploader.DeleteHistoricalSession(dateTime, ConvertCancellationToken(cancellationToken));

            var handler = DatabaseSessionDeleted;
            handler?.Invoke(this, CreateDatabaseSessionEventArgs(containerId, dateTime));
        }

        #endregion

        #region Private

        /// <summary>
        /// Each event gets a new random Identificator, so two events for the same session time
        /// carry different ids.
        /// </summary>
        private static DatabaseSessionEventArgs CreateDatabaseSessionEventArgs(Guid containerId, DateTime dateTime)
        {
            return new DatabaseSessionEventArgs(
                containerId, 
                new StateInTimeSessionInfo() { Identificator= Guid.NewGuid(), SessionDateTime = dateTime });
        }

        /// <summary>
        /// Only tokens created as CancellationTokenAdapter can be unwrapped; any other
        /// implementation, or null, yields a null cast result and throws ArgumentException.
        /// </summary>
        private System.Threading.CancellationToken ConvertCancellationToken(ICancellationToken cancellationToken)
        {
            var token = cancellationToken as CancellationTokenAdapter;
            if (token == null)
            {
                throw new ArgumentException($"Token must be of [{typeof(CancellationTokenAdapter)}] type.");
            }

            return token.Target;
        }

        #endregion
    }
}
