/*
 * Declares the operations that lock selection is keyed on, and the facade contract for checking
 * availability, reading zero-session and historical-session state, uploading and removing
 * sessions, and optimizing, each call taking a cancellation token.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.Database
{
    /// <summary>
    /// DatabaseContextLockProvider maps these values to lock statuses, and any value missing from
    /// its map counts as NoLock.
    /// </summary>
    public enum DbOperation
    {
        ThrowIfDatabaseIsNotAvailable,
        GetZeroSessionExists,
        GetZeroSessionDateTime,
        GetExistingHistoricalSession,
        UploadZeroSession,
        UploadHistoricalSession,
        DeleteHistoricalSession,
        Optimize,
        Validate
    }

    public interface IContainerDatabaseFacade
    {
        event EventHandler OnZeroSessionUploadStateChanged;

        DateTime GetZeroSessionDateTime(ICancellationToken cancellationToken);

        SessionState GetZeroSessionState(ICancellationToken cancellationToken);

        IEnumerable<DateTime> GetUploadedHistoricalSessions(ICancellationToken cancellationToken);

        void ThrowIfDatabaseIsNotAvailable(ICancellationToken cancellationToken);
        void OptimizeDatabase(ICancellationToken cancellationToken);
        void RemoveHistoricalSession(DateTime sessionDateTime, ICancellationToken operationCancellationToken);
        /// <summary>
        /// Unlike UploadHistoricalSession, this error handler returns a bool to the uploader.
        /// </summary>
        void UploadZeroSession(Func<ItemKey, StatusLevel, Exception, bool> itemImportErrorHandler, ICancellationToken cancellationToken);
        void UploadHistoricalSession(DateTime sessionDateTime, Action<ItemKey, StatusLevel, Exception> itemImportErrorHandler, ICancellationToken operationCancellationToken);
    }
}
