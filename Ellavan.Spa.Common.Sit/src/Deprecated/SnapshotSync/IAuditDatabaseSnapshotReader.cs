/*
 * Declares the audit database side of snapshot sync. It lists the session dates stored for a
 * container, deletes or uploads the session for a given date, and reports the zero-session upload
 * status and date. An upload reads through a long-term archive snapshot reader and runs under a
 * StaticReports bulk initiator, and both delete and upload take the deprecated cancellation token.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.SnapshotSync
{
    using System;
    using System.Collections.Generic;
    using Ellavan.Spa.Common.Sit.Database;
   

    /// <summary>
    /// Represents working with audit database.	
    /// </summary>
    public interface IAuditDatabaseSnapshotReader
    {
        event EventHandler<DatabaseSessionEventArgs> DatabaseSessionUploaded;
        
        event EventHandler<DatabaseSessionEventArgs> DatabaseSessionDeleted;

        ZeroSessionUploadStatus ZeroSessionUploadStatus { get; }

        DateTime ZeroSessionDateTime { get; }

        IEnumerable<DateTime> ReadItemDatabaseSessions(Configuration.Interfaces.IContainerConfiguration configuration);

        void DeleteContainerDatabaseSession(Configuration.Interfaces.IContainerConfiguration configuration,
            DateTime sessionDateTime, Common.ICancellationToken cancellationToken);

        void UploadContainerDatabaseSession(Configuration.Interfaces.IContainerConfiguration configuration,
            ILongTermArchiveSnapshotReader ltaSnapshotReader, DateTime sessionDateTime,
            StaticReports.IBulkInitiator bulkInitiator, Common.ICancellationToken cancellationToken, out bool errorOccured);
    }  
}
