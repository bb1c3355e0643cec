using System;
using Ellavan.Common.SitLib.Upload;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    /// <summary>
    /// Database manager for SRS configuration reporting (confrep).
    /// </summary>
    public class ConfDbManager : ConfCommonManager<DatabaseOperator>
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ConfDbManager">ConfDbManager</see> class.
        /// </summary>
        /// <param name="connectionString">Connection string to MSSQL server.</param>
        /// <param name="iicp">
		/// Pointer to function that is used to invoke action on the thread
        /// which created the UI control or null if the action shouldn't
        /// be invoked on a specific thread.
        /// </param>
        public ConfDbManager(string connectionString, Action<Action> iicp, int connectionTimeout, int operationTimeout, ITraceLogger trace)
            : base(connectionString, iicp, connectionTimeout, operationTimeout, trace)
        {
            dbOperator = new DatabaseOperator("System.Data.SqlClient", connectionString,
                connectionTimeout, operationTimeout);
        }

        // Lost from the decompiled tree; its callers (059 and 143 ConfDbManagerAdapter) pass a token
        // and no deadlock retry configuration: a plain operator that the token cancels.
        public ConfDbManager(string connectionString, Action<Action> iicp, int connectionTimeout, int operationTimeout, ITraceLogger trace, ICancellationToken cancellationToken)
            : base(connectionString, iicp, connectionTimeout, operationTimeout, trace, cancellationToken)
        {
            dbOperator = new DatabaseOperator("System.Data.SqlClient", connectionString, connectionTimeout, operationTimeout);
            if (cancellationToken.IsCancellationRequested)
                dbOperator.Cancel();
        }

        /// <summary>
        /// This overload requires a non-null token, since the base constructor registers on its
        /// wait handle.
        /// </summary>
        public ConfDbManager(string connectionString, Action<Action> iicp, int connectionTimeout, int operationTimeout, ITraceLogger trace, DeadlockRetryConfiguration retryConfig, ICancellationToken cancellationToken)
            : base(connectionString, iicp, connectionTimeout, operationTimeout, trace, cancellationToken)
        {
            var policy=new RetryPolicy(retryConfig, trace);
            dbOperator= new ReportingDatabaseOperator("System.Data.SqlClient",connectionString,connectionTimeout,operationTimeout,policy, cancellationToken);
            // A token already cancelled before construction does not signal the callback again in
            // time, so the operator is cancelled here directly.
            if (cancellationToken.IsCancellationRequested)
                dbOperator.Cancel();

        }

        /// <summary>
        /// Returns version of Confrep data base.
        /// </summary>
        /// <returns>Value of version.</returns>
        public int GetDbVersion()
        {
            // Stays 0 if the dispatcher never runs the action.
            var retVal = 0;
            this.InvokeHelper(() =>
                retVal = dbOperator.GetDbVersion());

            return retVal;
        }



        /// <summary>
        /// Optimizes data base (executes OPTIMIZE DATABASE command).
        /// </summary>
        public void OptimizeDatabase()
        {
            this.InvokeHelper(() =>
                dbOperator.OptimizeDatabase());
        }
    }
}
