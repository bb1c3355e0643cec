/*
 * Keeps one container's database state in memory. The zero session's date and state stay at their
 * constructor defaults, while upload and remove calls add historical session dates to a set and
 * take them out. The public constructor chains to the private one, so the collections and defaults
 * exist before the key and tracer are checked and stored. Database-side operations such as the
 * availability check, optimization and zero session upload only write a trace line.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.Manager.Stubs
{
    public class ContainerDatabaseFacadeStub : IContainerDatabaseFacade
    {
        private readonly ITracer tracer;
        private readonly ContainerKey containerKey;
        private readonly List<ZeroSessionSnapshotKey> snapshotKeys;

        /// <summary>
        /// Maps each uploaded historical session date to its state. A date appears at most once,
        /// because upload rejects a date already present and remove rejects one that is absent.
        /// </summary>
        private readonly Dictionary<DateTime, SessionState> uploadedHistoricalSessions;
        private DateTime zeroSessionDateTime;
        private SessionState zeroSessionState;

        public ContainerDatabaseFacadeStub( ContainerKey containerKey, ITracer tracer ) : this( )
        {
            if( containerKey == null )
                throw new ArgumentNullException( nameof( containerKey ) );
            if( tracer == null )
                throw new ArgumentNullException( nameof( tracer ) );
            this.containerKey = containerKey;
            this.tracer = tracer;
        }

        private ContainerDatabaseFacadeStub( )
        {
            // These fields are private and set only here, so GetZeroSessionDateTime and
            // GetZeroSessionState return these values for the life of the object.
            this.zeroSessionDateTime = default(DateTime);
            this.zeroSessionState = SessionState.Completed;
            this.snapshotKeys = new List<ZeroSessionSnapshotKey>( );
            this.uploadedHistoricalSessions = new Dictionary<DateTime, SessionState>( );
        }

        public event EventHandler OnZeroSessionUploadStateChanged;

        public DateTime GetZeroSessionDateTime( ICancellationToken cancellationToken )
        {
            return this.zeroSessionDateTime;
        }

        public SessionState GetZeroSessionState( ICancellationToken cancellationToken )
        {
            return this.zeroSessionState;
        }

        public IEnumerable<DateTime> GetUploadedHistoricalSessions( ICancellationToken cancellationToken )
        {
            // Returns the dictionary's live key view rather than a copy, so later uploads or
            // removals show through it. Changing the dictionary while a caller enumerates the view
            // makes the enumerator throw InvalidOperationException.
            return this.uploadedHistoricalSessions.Keys;
        }

        public void ThrowIfDatabaseIsNotAvailable( ICancellationToken cancellationToken )
        {
            // Only traces the call and never throws, so callers always see the database as
            // available.
            this.tracer.Info( nameof( ThrowIfDatabaseIsNotAvailable ) );
        }

        public void OptimizeDatabase( ICancellationToken cancellationToken )
        {
            this.tracer.Info( $"{nameof(OptimizeDatabase)}: {this.containerKey}" );
        }

        public void RemoveHistoricalSession( DateTime sessionDateTime, ICancellationToken operationCancellationToken )
        {
            if( !this.uploadedHistoricalSessions.ContainsKey( sessionDateTime ) )
                throw new InvalidOperationException( $"Unable to remove historical session {sessionDateTime}. Does not exist." );
            this.uploadedHistoricalSessions.Remove( sessionDateTime );
        }

        public void UploadZeroSession( Func<ItemKey, StatusLevel, Exception, bool> itemImportErrorHandler, ICancellationToken cancellationToken )
        {
            this.tracer.Info( $"{nameof(UploadZeroSession)}: { this.containerKey }" );
        }

        public void UploadHistoricalSession( DateTime sessionDateTime, Action<ItemKey, StatusLevel, Exception> itemImportErrorHandler, ICancellationToken operationCancellationToken )
        {
            // Example: uploading a session for date T stores T as PartiallyUploaded. A second
            // upload of T throws, while RemoveHistoricalSession(T) followed by a new upload of T
            // succeeds.
            if( this.uploadedHistoricalSessions.ContainsKey( sessionDateTime ) )
                throw new InvalidOperationException( $"Unable to upload historical session {sessionDateTime}. Already exist." );
            this.uploadedHistoricalSessions.Add( sessionDateTime, SessionState.PartiallyUploaded );
        }
    }
}
