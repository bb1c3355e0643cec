/*
 * Copies a set of DataTables into SQL Server tables in one transaction per attempt and retries the
 * whole set after some failures. WriteToDatabase builds a timeout opener, then loops: open, choose
 * bulk copy options, call WriteWithBulkCopy, until it reports a commit or throws. The retry
 * counters are locals of that loop passed by ref, so they carry over between attempts. With
 * ConstraintCheck.Auto the options depend on IsDenormalizedStore, which probes each server and
 * database once and caches the answer in a dictionary held by the instance. Every database call
 * goes through the injected invoker delegate.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Ellavan.Common.SitLib.Utils;

    public class SQLBulkCopyManager : IBulkCopyManager
    {
        protected int connectionTimeout;

        protected ITraceLogger trace;

        /// <summary>
        /// Values set inside the lambdas given to this delegate are read right after the call, so
        /// the code relies on each action having run by the time invoker returns.
        /// </summary>
        protected Action<Action> invoker;

        /// <summary>
        /// On always adds CheckConstraints, Auto adds it only when the destination is a
        /// denormalized store, and any other value keeps the default options.
        /// </summary>
        protected ConstraintCheck constraintCheck;

        /// <summary>
        /// Probe results keyed by server and database name; entries are only ever added, never
        /// removed.
        /// </summary>
        private readonly Dictionary<ConnectionKey, bool> isDestinationDbDenormalizedStore = new Dictionary<ConnectionKey, bool>();

        /// <summary>
        /// Backing field shared by OperationTimeout and BulkCopyTimeout; it becomes
        /// SqlBulkCopy.BulkCopyTimeout, in seconds, so 300 is five minutes.
        /// </summary>
        private int operationTimeout = 300;

        /// <summary>
        /// Runs the four-argument constructor first, then replaces the default timeout of 300.
        /// </summary>
        public SQLBulkCopyManager(
            int connectionTimeout, int operationTimeout, ConstraintCheck cc,
            Action<Action> iicp,
            ITraceLogger trace) : this(connectionTimeout, cc, iicp, trace)
        {
            this.OperationTimeout = operationTimeout;
        }

        public SQLBulkCopyManager(
            int connectionTimeout, ConstraintCheck cc,
            Action<Action> iicp,
            ITraceLogger trace)
        {
            this.connectionTimeout = connectionTimeout;
            this.invoker = iicp;
            this.trace = trace;
            this.constraintCheck = cc;
        }

        public int OperationTimeout
        {
            get { return this.operationTimeout; }
            set { this.operationTimeout = value; }
        }

        public int BulkCopyTimeout
        {
            get { return this.operationTimeout; }
            set { this.operationTimeout = value; }
        }

        public int BatchSize { get; set; } = 4000;

        /// <summary>
        /// Failure count at which a SqlException is rethrown instead of retried; zero or less
        /// removes this limit.
        /// </summary>
        public int DeadLockErrorCount { get; set; } = 3;

        public bool DeleteOldRecs { get; set; }

        // default: not defined yet
        public int StoreRecDays { get; set; } = -1;

        // default: 50,000 records
        public int StoreRecBlockSize { get; set; } = 50000;

        /// <summary>
        /// The IBulkCopyManager form: writes over a connection of its own to connectionString.
        /// </summary>
        public void WriteToDatabase(string connectionString, DataTable[] Tables, string[] destinations, ICancellationToken ct)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                // The using block closes the connection once all retries end, whether by commit or
                // by an exception.
                WriteToDatabase(connection, Tables, destinations, ct);
            }
        }

        public void WriteToDatabase(SqlConnection connection, DataTable[] Tables, string[] destinations, ICancellationToken ct)
        {
            IOpenConnectionOperation openConnectionOp = null;
            // The opener is built once and reused by every attempt below.
            invoker(() => openConnectionOp = new TimeoutOpenSqlConnection(connection, this.connectionTimeout, this.trace, ct));

            bool bCondition = false;
            int i = 0;
            int iDeadLockCount = 0;
            // Leaves only when WriteWithBulkCopy sets bCondition after a commit; every other way
            // out is an exception thrown from inside the loop.
            while (!bCondition)
            {
                // Checked before each attempt, so a cancelled upload neither reopens nor copies
                // again.
                ct.ThrowIfCancellationRequested();

                invoker(() => openConnectionOp.Open());

                // remove all the constraints check
                SqlBulkCopyOptions options = SqlBulkCopyOptions.Default;
                // Options are rebuilt on each attempt, but the store probe reaches the database
                // only the first time for a given destination.
                if (this.constraintCheck == ConstraintCheck.On || (this.constraintCheck == ConstraintCheck.Auto && IsDenormalizedStore(connection)))
                {
                    options |= SqlBulkCopyOptions.CheckConstraints;
                }

                // *************** BulkCopy() starts
                WriteWithBulkCopy(connection, Tables, destinations, options, ct,
                    ref bCondition, ref i, ref iDeadLockCount);
            }
        }

        /// <summary>
        /// Returns true when OBJECT_ID finds "&lt;database&gt;..DenormalizedStore". A missing object
        /// gives DBNull, which fails the parse and yields false.
        /// </summary>
        private static bool CheckCloudDatabaseReadyness(SqlConnection connection)
        {
            object res = null;
            string query = "SELECT OBJECT_ID(@objectName)";

            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = query;
                // The name joins the connection's current database with an empty schema part. The
                // query runs before WriteWithBulkCopy begins a transaction, so the command has no
                // transaction to join.
                cmd.Parameters.AddWithValue("@objectName", string.Format("{0}..DenormalizedStore", connection.Database));

                res = cmd.ExecuteScalar();
                int id;

                if (res != null && int.TryParse(res.ToString(), out id))
                {
                    return id > 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks whether connection refers to database suitable to use as denormalized store
        /// </summary>
        private bool IsDenormalizedStore(SqlConnection connection)
        {
            bool isDenmormalizedStore = false;

            try
            {
                // Built from DataSource and Database, so connections to the same server and
                // database share one cache entry regardless of letter case.
                var destinationId = new ConnectionKey();
                destinationId.SetServerName(connection.DataSource);
                destinationId.SetDatabaseName(connection.Database);

                // check if have the needed bit in cache
                if (!this.isDestinationDbDenormalizedStore.TryGetValue(destinationId, out isDenmormalizedStore))
                {
                    this.trace.TraceInformation("Checking Constraint:...", connection.Database, connection.DataSource);
                    // If the probe throws, the catch below returns false and the Add is skipped,
                    // so the next call probes again.
                    this.invoker(() => isDenmormalizedStore = CheckCloudDatabaseReadyness(connection));
                    this.trace.TraceInformation("Checking Constraint: {0}.", isDenmormalizedStore);

                    this.isDestinationDbDenormalizedStore.Add(destinationId, isDenmormalizedStore);
                }
            }
            catch (Exception ex)
            {
                this.trace.TraceWarning("Couldn't check whether database is denormalized store, using false. {0}", ex);
            }

            return isDenmormalizedStore;
        }

        /// <summary>
        /// One attempt: begin a transaction, copy each table, commit, and set bCondition. On
        /// failure it rolls back, then either returns with bCondition still false so the caller
        /// retries, or rethrows.
        /// </summary>
        private void WriteWithBulkCopy(
            SqlConnection connection,
            DataTable[] tables,
            string[] destinations,
            SqlBulkCopyOptions options,
            ICancellationToken ct,
            ref bool bCondition,
            ref int iDeadLockCount,
            ref int i)
        {
            SqlTransaction sqlTransaction = null;
            SqlBulkCopy cloudBulk = null;

            try
            {
                invoker(() =>
                {
                    sqlTransaction = connection.BeginTransaction("Default");
                    cloudBulk = new SqlBulkCopy(connection, options, sqlTransaction);
                });

                cloudBulk.BulkCopyTimeout = this.BulkCopyTimeout;
                // Every 5000 rows the handler checks for cancellation; setting Abort ends
                // WriteToServer with an exception, which the catch turns into a cancellation.
                cloudBulk.NotifyAfter = 5000;

                cloudBulk.SqlRowsCopied += (a, x) =>
                    {
                        if (ct.IsCancellationRequested)
                        {
                            x.Abort = true;
                        }
                    };

                // Extra destinations are ignored, while fewer destinations than tables is an
                // error. The check runs inside the try after the transaction starts, so this
                // exception also passes through the rollback and is rethrown as a non-SQL
                // exception.
                if (tables.GetLength(0) > destinations.GetLength(0))
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(destinations),
                        destinations.GetLength(0),
                        @"Parameter ""destinations"" must contain at least same number of items as parameter ""Tables"".");
                }

                // copying
                for (int i1 = 0; i1 < tables.GetLength(0); i1++)
                {
                    // Table i1 goes to destinations[i1]. All tables share one SqlBulkCopy and one
                    // transaction, so a failure on any table also rolls back the tables copied
                    // before it.
                    cloudBulk.DestinationTableName = destinations[i1];

                    invoker(() => cloudBulk.WriteToServer(tables[i1]));
                }

                invoker(() => sqlTransaction.Commit());

                bCondition = true;
            }
            catch (Exception ex)
            {
                // A cancellation, including one that aborted the copy, leaves here before any
                // rollback or retry; the finally block still closes the copier and disposes the
                // transaction.
                ct.ThrowIfCancellationRequested();

                var isNeedToThrowException = false;

                // Every failure adds one here, whatever its cause.
                iDeadLockCount++;
                this.trace.TraceError(@"Unexpected exception while copying data to cloud: {0}, ""{1}"", DLE: {2}.", ex.GetType(), ex.Message, iDeadLockCount);

                try
                {
                    // rollback
                    invoker(() => sqlTransaction.Rollback());
                }
                catch (InvalidOperationException iox)
                {
                    // i counts rollback failures of this type across attempts; once it passes 3,
                    // on the fourth, the original copy exception is rethrown below.
                    i++;
                    this.trace.TraceError(@"Unable Rollback SQL changes: {0}, ""{1}"".", iox.GetType(), iox.Message);

                    if (i > 3)
                    {
                        isNeedToThrowException = true;
                    }
                }
                catch (Exception ex2)
                {
                    this.trace.TraceError(@"Unable Rollback SQL changes: {0}, ""{1}"".", ex2.GetType(), ex2.Message);

                    if (ex2.GetType() == typeof(System.Runtime.InteropServices.COMException))
                    {
                        this.trace.TraceError(@"Unable Rollback SQL changes: DLE: " + iDeadLockCount + ", " + ((System.Runtime.InteropServices.COMException)ex2));
                    }
                    else
                    {
                        this.trace.TraceError(@"Unable Rollback SQL changes: DLE: " + iDeadLockCount + ", " + ex2);
                    }

                    if (ex2.GetType() == typeof(SqlException))
                    {
                        this.trace.TraceError(@"Unable Rollback SQL changes: SQL Exception, Code: {0}. DLE: {1}, {2}", ((SqlException)ex2).Number, iDeadLockCount, (SqlException)ex2);
                    }

                    // Any other rollback failure rethrows the rollback exception itself, not the
                    // copy error that caused it.
                    throw;
                }

                if (isNeedToThrowException)
                {
                    throw;
                }

                // An exact type check: only SqlException can lead to a retry, and every other
                // exception is rethrown in the else branch.
                if (ex.GetType() == typeof(SqlException))
                {
                    this.trace.TraceError(@"Unexpected exception while copying data to cloud, try again, DLE: " + iDeadLockCount + ", " + ex.Message + @", Error code: " + ((SqlException)ex).Number);

                    // 1205 is SQL Server's deadlock-victim error, and it is counted a second time.
                    // With DeadLockErrorCount 3 and a start at 0, the first deadlock brings the
                    // count to 2 and retries, and the second brings it to 4 and rethrows.
                    if (((SqlException)ex).Number == 1205)
                    {
                        iDeadLockCount++;
                        this.trace.TraceError(@"Deadlock: " + iDeadLockCount);
                    }

                    // 1105 means the filegroup has no space; it is rethrown at once, whatever the
                    // count.
                    if (((SqlException)ex).Number == 1105)
                    {
                        this.trace.TraceError(@"Filegroup is full and cannot grow. " + ex.Message);
                        throw;
                    }

                    // With a limit of 3 and a non-deadlock SqlException each time, the count goes
                    // 1, 2, 3 and the third failure is rethrown. Falling through returns normally,
                    // so the caller tries again.
                    if (this.DeadLockErrorCount > 0 && iDeadLockCount >= this.DeadLockErrorCount)
                    {
                        throw;
                    }
                }
                else
                {
                    throw; // unknown exception
                }
            }
            finally
            {
                // close
                if (cloudBulk != null)
                {
                    this.invoker(() => cloudBulk.Close());
                }

                // dispose
                if (sqlTransaction != null)
                {
                    this.invoker(() => sqlTransaction.Dispose());
                }
            }
        }

        /// <summary>
        /// Cache key of server and database name whose equality ignores case.
        /// </summary>
        private sealed class ConnectionKey
        {
            private string dbName;
            private string dbServer;

            internal string GetDatabaseName()
            {
                return this.dbName;
            }

            internal void SetDatabaseName(string value)
            {
                this.dbName = value;
            }

            internal string GetServerName()
            {
                return this.dbServer;
            }

            internal void SetServerName(string value)
            {
                this.dbServer = value;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is ConnectionKey traceObject))
                {
                    return false;
                }

                return this.MatchesKey(traceObject);
            }

            public bool MatchesKey(ConnectionKey obj)
            {
                var newobj = obj;

                if ((newobj.GetServerName().Equals(this.GetServerName(), StringComparison.CurrentCultureIgnoreCase))
                    && (newobj.GetDatabaseName().Equals(this.GetDatabaseName(), StringComparison.CurrentCultureIgnoreCase)))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Both names are lowercased before hashing, so keys that MatchesKey treats as equal,
            /// such as "SRV1"/"Db" and "srv1"/"DB", get the same hash.
            /// </summary>
            public override int GetHashCode()
            {
                return this.GetServerName().ToLower().GetHashCode() ^ this.GetDatabaseName().ToLower().GetHashCode();
            }
        }
    }
}
