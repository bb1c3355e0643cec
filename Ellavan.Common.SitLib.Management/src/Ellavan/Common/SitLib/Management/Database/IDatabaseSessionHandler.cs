/*
 * Declares the contract for storing, listing and deleting database sessions built from snapshots,
 * with separate calls for the one zero session; implementations are disposable, and the upload and
 * session delete calls take an optional cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ellavan.Common.SitLib.Management.Snapshot;

namespace Ellavan.Common.SitLib.Management.Database
{
    public interface IDatabaseSessionHandler : IDisposable
    {
        DateTime GetZeroSessionDateTime();
        IList<DatabaseSession> GetAvailableSessions();
        void DeleteSession(DatabaseSession session, CancellationToken? cancellationToken = null);
        void UploadSession(IEnumerable<SnapshotInfo> snapshots, DateTime sessionDateTime, bool isZeroSession, CancellationToken? cancellationToken = null);
        void DeleteZeroSession();
        bool ZeroSessionExists();
        void InitializeDatabaseStoringSession();
    }
}
