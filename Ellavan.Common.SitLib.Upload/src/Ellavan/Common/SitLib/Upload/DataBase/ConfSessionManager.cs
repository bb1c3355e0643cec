using System;
using System.Collections.Generic;

using Ellavan.Common.SitLib.Upload;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    /// <summary>
    /// Performs bulk insert and removal of confrep sessions.
    /// </summary>
    public class ConfSessionManager : ConfCommonManager<DatabaseOperator>
    {
        #region Constructors
        /// <summary>
        /// Instantiates a new instance of ConfSessionManager class.
        /// </summary>
        /// <param name="connectionString">Database connection string.</param>
        /// <param name="iicp">Reference to IIC persist thread method.</param>
        /// <param name="trace">Trace object.</param>
        public ConfSessionManager( string connectionString, string normalMoName, Guid moId, Action<Action> iicp,
            int connectionTimeout, int operationTimeout, int productCode, ITraceLogger trace )
            : base(connectionString, iicp, connectionTimeout, operationTimeout, trace)
        {
            this.normalMoName = normalMoName;
            this.moId = moId;
            this.productCode = productCode;
            // This constructor builds a plain DatabaseOperator without deadlock retry or
            // cancellation support.
            dbOperator = new DatabaseOperator(SQLProvider.sProvider, connectionString, connectionTimeout, operationTimeout );
        }

        // Lost from the decompiled tree; its callers (059 and 143 ConfSessionManagerAdapter) pass a
        // token and no deadlock retry configuration: a plain operator that the token cancels.
        public ConfSessionManager( string connectionString, string normalMoName, Guid moId, Action<Action> iicp,
            int connectionTimeout, int operationTimeout, int productCode, ITraceLogger trace, ICancellationToken cancellationToken )
            : base(connectionString, iicp, connectionTimeout, operationTimeout, trace, cancellationToken)
        {
            this.normalMoName = normalMoName;
            this.moId = moId;
            this.productCode = productCode;
            dbOperator = new DatabaseOperator(SQLProvider.sProvider, connectionString, connectionTimeout, operationTimeout );
            if (cancellationToken.IsCancellationRequested)
            {
                dbOperator.Cancel();
            }
        }

        /// <summary>
        /// Instantiates a new instance of ConfSessionManager class.
        /// </summary>
        /// <param name="connectionString">Database connection string.</param>
        /// <param name="iicp">Reference to IIC persist thread method.</param>
        /// <param name="trace">Trace object.</param>
        public ConfSessionManager( string connectionString, string normalMoName, Guid moId, Action<Action> iicp,
            int connectionTimeout, int operationTimeout, int productCode,
            ITraceLogger trace, DeadlockRetryConfiguration retryConfig, ICancellationToken cancellationToken )
            : base(connectionString, iicp, connectionTimeout, operationTimeout, trace, cancellationToken)
        {
            this.normalMoName = normalMoName;
            this.moId = moId;
            this.productCode = productCode;
            var retryHandler = new RetryPolicy(retryConfig, trace);
            this.dbOperator = new ReportingDatabaseOperator(SQLProvider.sProvider, connectionString,
                connectionTimeout, operationTimeout, retryHandler, cancellationToken );
            // A token cancelled before construction cancels the operator at once, so the first
            // database call does not start work.
            if (cancellationToken.IsCancellationRequested)
            {
                dbOperator.Cancel();
            }
        }

        // Lost from this copy; 162's copy has it and 163 DatabaseSessionHandler calls it: the
        // operator comes from the caller's creation policy (162's RetryingDatabaseOperator).
        public ConfSessionManager( string connectionString, string normalMoName, Guid moId, Action<Action> iicp,
            int connectionTimeout, int operationTimeout, int productCode, ITraceLogger trace, DeadlockRetryConfiguration retryConfig,
            ICancellationToken cancellationToken, ICreationPolicy<IDatabaseOperator> dbOperatorCreationPolicy )
            : base(connectionString, iicp, connectionTimeout, operationTimeout, trace, cancellationToken)
        {
            this.normalMoName = normalMoName;
            this.moId = moId;
            this.productCode = productCode;
            dbOperator = (DatabaseOperator)dbOperatorCreationPolicy.Create();
            if (cancellationToken.IsCancellationRequested)
            {
                dbOperator.Cancel();
            }
        }

        /// <summary>
        /// Instantiates a new instance of ConfSessionManager class.
        /// </summary>
        /// <param name="connectionString">Database connection string.</param>
        /// <param name="iicp">Reference to IIC persist thread method.</param>
        /// <param name="trace">Trace object.</param>
        public ConfSessionManager( string connectionString, string normalMoName, Guid moId, Action<Action> iicp,
            int connectionTimeout, int operationTimeout, int productCode, IBulkInitiator bulkInitiator, ITraceLogger trace, DeadlockRetryConfiguration retryConfig, ICancellationToken cancellationToken )
            : base(connectionString, iicp, connectionTimeout, operationTimeout, trace, cancellationToken)
        {
            this.normalMoName = normalMoName;
            this.moId = moId;
            this.productCode = productCode;
            this.bulkInitiator = bulkInitiator;
            var retryHandler = new RetryPolicy(retryConfig, trace);
            this.dbOperator = new ReportingDatabaseOperator(SQLProvider.sProvider, connectionString,
                connectionTimeout, operationTimeout, retryHandler, cancellationToken );
            if (cancellationToken.IsCancellationRequested)
            {
                dbOperator.Cancel();
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Gets a zero session timestamp for a given MonitoredObjec record. If none exists, timestamp assigned as DateTime.MinValue.
        /// </summary>
        /// <returns>Timestamp with UTC timezone.</returns>
        public DateTime GetZeroSessionDateTime()
        {
            // Kept as DateTime.MinValue if InvokeHelper returns without running the lambda.
            DateTime latestSessionDateTime = DateTime.MinValue;

            InvokeHelper(() => {
                latestSessionDateTime = dbOperator.GetZeroSessionDateTime(normalMoName, productCode, moId);
            });
            return latestSessionDateTime;
        }

        /// <summary>
        /// Retrieves collection of available sessions.
        /// </summary>
        /// <returns>Collection of available sessions.</returns>
        public IEnumerable<IConfRepSession> GetAvailableSessionCollection()
        {
            // Stays null, not empty, if the lambda never assigns it.
            IEnumerable<IConfRepSession> sessionCollection = null;

            InvokeHelper(() => {
                sessionCollection = dbOperator.GetAvailableSessions(normalMoName, productCode, moId);
            });

            return sessionCollection;
        }

        /// <summary>
        /// Attempts to delete zero IIC session for a monitoring plan.
        /// </summary>
        public void DeleteZeroSession()
        {
            try
            {
                // Runs before the delete so the delete falls inside the bulk transaction; with no
                // bulk initiator this does nothing and the delete runs on its own.
                InitBulk();
                trace.TraceInformation("Deleting zero session of '" + normalMoName + "'");
                InvokeHelper(() => dbOperator.DeleteZeroSession(normalMoName, productCode, moId));
                trace.TraceInformation("Deleted zero session of '" + normalMoName+ "'");
                // Only reached when the delete succeeded, so the bulk close here follows a
                // completed delete.
                FinishBulk();
                trace.TraceInformation("Committed deleting zero session of '" + normalMoName + "'");
            }
            catch (OperationCanceledException)
            {
                // Cancellation skips tracing and FinishBulk, leaving the bulk end to whoever
                // handles the cancellation.
                throw; // quick exit
            }
            catch (Exception ex)
            {
                // A failure caused by cancellation surfaces as OperationCanceledException instead
                // of the original error, and the bulk is then not finished here.
                cancellationToken.ThrowIfCancellationRequested();
                trace.TraceInformation(string.Format("Exception in deleting session of '{0}'. {1}", normalMoName, ex));
                // The bulk is still closed on failure so the transaction opened by InitBulk is not
                // left open; if FinishBulk itself throws, that exception replaces the original
                // one.
                FinishBulk();
                throw;
            }
        }

        /// <summary>
        /// Deletes session.
        /// </summary>
        /// <param name="session">Session to delete.</param>
        public void DeleteSession( IConfRepSession session )
        {
            try
            {
                InitBulk();
                trace.TraceInformation("Deleting session of '" + normalMoName + "'");
                // The false argument is passed as is to the operator; its meaning is set there.
                InvokeHelper(() => dbOperator.DeleteSession(session, false, normalMoName, productCode, moId));
                trace.TraceInformation("Deleted session of '" + normalMoName + "'");
                FinishBulk();
                trace.TraceInformation("Committed deleting zero session of '" + normalMoName + "'");
            }
            catch (OperationCanceledException)
            {
                throw; // quick exit
            }
            catch (Exception ex)
            {
                // Same ordering rule as DeleteZeroSession: cancellation wins over tracing and
                // finishing the bulk.
                cancellationToken.ThrowIfCancellationRequested();
                trace.TraceInformation(string.Format("Exception in deleting session of '{0}'. {1}", normalMoName, ex));
                FinishBulk();
                throw;
            }
        }

        public void UpdateSessionNames()
        {
            InvokeHelper(() => {
                dbOperator.UpdateSessionsNames(normalMoName, moId);
            });
        }

        // Init transaction
        private void InitBulk()
        {
            // Only the constructor taking IBulkInitiator sets this field; the other two leave it
            // null, making bulk calls no-ops.
            if (bulkInitiator != null)
            {
                // The initiator decides whether the callback runs, so several managers can share
                // one bulk.
                bulkInitiator.InitBulk(() => InitBulkInsert());
            }
        }

        private void InitBulkInsert()
        {
            InvokeHelper(() => dbOperator.InitBulkOperation2());
        }

        // Commit or rollback transaction
        public void FinishBulk()
        {
            if (bulkInitiator != null)
            {
                // The initiator decides whether this commits or rolls back.
                bulkInitiator.DeinitBulk(() => DeinitBulk());
            }
        }

        private void DeinitBulk()
        {
            InvokeHelper(() =>
            {
                dbOperator.EndBulkOperation2();
            });
        }

        #endregion

        #region Data members
        /// <summary>
        /// Normal linearized object path, which is used as a grouping
        /// key in monitoring plan reports.
        /// </summary>
        private readonly string normalMoName;

        private readonly Guid moId;

        private readonly int productCode;

        private readonly IBulkInitiator bulkInitiator;
        #endregion

    }
}
