/*
 * Bulk copies a set of in-memory DataTables into SQL Server tables inside one transaction per
 * attempt, and repeats the whole set after certain SQL failures. WriteToDatabase opens the
 * connection and picks the bulk copy options. It then calls WriteToDB in a loop until WriteToDB
 * sets a ref success flag or throws. The failure counters live in WriteToDatabase and are passed
 * by ref, so they carry over between attempts. Every call on the connection, transaction or bulk
 * copy goes through the iicp delegate. The constraint-check result is cached per server and
 * database for the life of the instance.
 */
using Ellavan.Audit;
using Ellavan.Common.SitLib.Ellavan_Audit_4_VMA_NetEnterprise;
using Ellavan.Common.SitLib.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public class SQLBulkCopyManager : IBulkCopyManager
    {
        protected int connectionTimeout;
        protected ITraceLogger trace;
        /// <summary>
        /// Wraps each database call; whatever it does around the action applies equally to open,
        /// write, commit, rollback and disposal.
        /// </summary>
        protected Action<Action> iicp;

        /// <summary>
        /// Seconds handed to SqlBulkCopy.BulkCopyTimeout; OperationTimeout and BulkCopyTimeout both
        /// read and write this one field.
        /// </summary>
        private int bulkCopyTimeout = 300;
        private int batchSize = 4000;
        /// <summary>
        /// Retry limit read in WriteToDB as this.deadLockErrorCount, because a ref parameter with
        /// the same name shadows it there.
        /// </summary>
        private int deadLockErrorCount = 3;
        private int storeRecDays=-1;
        private bool deleteOldRecs = false;
        private int storeRecBlockSize = 50000;
        /// <summary>
        /// Yes always adds CheckConstraints, and Auto adds it only when DBHasForeignKeyConstraint
        /// returns true. Any other value keeps the default options.
        /// </summary>
        protected ConstraintCheck cc;

        public SQLBulkCopyManager(
            int connectionTimeout, int operationTimeout, ConstraintCheck cc,
            Action<Action> iicp, ITraceLogger trace)
            : this(
            connectionTimeout, cc, iicp, trace)
        {
            // Set after the chained constructor runs, so the passed value replaces the 300-second
            // default.
            OperationTimeout = operationTimeout;
        }

        public SQLBulkCopyManager(int connectionTimeout, ConstraintCheck cc, Action<Action> iicp, ITraceLogger trace)
        {
            this.connectionTimeout = connectionTimeout;
            this.iicp = iicp;
            this.trace = trace;
            this.cc = cc;
        }

        public int OperationTimeout
        {
            get { return bulkCopyTimeout; }
            set { bulkCopyTimeout = value; }
        }


        /// <summary>
        /// Filled only by a check that completes, and read before every Auto-mode attempt. It is a
        /// plain Dictionary with no locking.
        /// </summary>
        private readonly Dictionary<DBData, bool> DBsWithForeignKeyConstraintCheck = new Dictionary<DBData, bool>();

        private static bool ReadForeignKeyConstraint(SqlConnection cnn)
        {
            using (var sqlCommand = cnn.CreateCommand())
            {
                // The database name goes into a string literal, so single quotes are doubled: a
                // name a'b becomes 'a''b'.
                var selectSql = string.Format("select OBJECTPROPERTY(OBJECT_ID('{0}'),'ExecIsTriggerDisabled')"
                    , cnn.Database.Replace("'", "''"));
                sqlCommand.CommandText = selectSql;
                var o = sqlCommand.ExecuteScalar();
                int value;
                // A NULL from the server comes back as DBNull, whose empty text fails to parse, so
                // it gives false like any non-integer; only a value above zero gives true.
                if (o != null && int.TryParse(o.ToString(), out value))
                {
                    return value > 0;
                }
            }
            return false;
        }


        public void WriteToDatabase(
            string connectionString, DataTable[] Tables, string[] destinations, ICancellationToken ct)
        {
            SqlConnection cnn = new SqlConnection(connectionString);//create connection to database

            try
            {
                var oConnection = new TimeoutOpenSqlConnection(cnn, connectionTimeout, trace, ct);
                bool result = false;
                // Shadows the limit field and starts at zero on every WriteToDatabase call.
                int deadLockErrorCount = 0;
                int sqlConnectionErrorCount = 0;
                SqlBulkCopyOptions sqlBulkCopyOptions;

                // Each pass opens again and rereads the options; the result flag and both counters
                // are updated by WriteToDB through ref.
                while (result == false)
                {
                    // A cancel between attempts stops the loop before the connection is opened
                    // again.
                    ct.ThrowIfCancellationRequested();
                    iicp(oConnection.Open);
                    sqlBulkCopyOptions = SqlBulkCopyOptions.Default;

                    if (cc == ConstraintCheck.Yes || (cc == ConstraintCheck.Auto && DBHasForeignKeyConstraint(cnn)))
                        sqlBulkCopyOptions |= SqlBulkCopyOptions.CheckConstraints;

                    WriteToDB(cnn, Tables, destinations, sqlBulkCopyOptions, ct, ref result, ref deadLockErrorCount, ref sqlConnectionErrorCount);
                }
            }
            finally
            {
                // Runs after success or any exception, and disposal also goes through iicp.
                if (cnn != null)
                    iicp(cnn.Dispose);     //Dispose database connection
            }
        }

        /// <summary>
        /// Looks in the cache first, so after a completed check the query runs only once per server
        /// and database pair. If the check throws, a warning is logged, nothing is cached and false
        /// is returned. Auto mode then copies without CheckConstraints, and the next attempt
        /// queries again.
        /// </summary>
        private bool DBHasForeignKeyConstraint(SqlConnection cnn)
        {
            bool hasConstraint;
            var dbData = new DBData
            {
                DBName = cnn.Database,
                Server = cnn.DataSource
            };
            if (!DBsWithForeignKeyConstraintCheck.TryGetValue(dbData, out hasConstraint))
            {
                try
                {
                    trace.TraceInformation(Resources.DbcheckExecutionContext, cnn.Database, cnn.DataSource);
                    iicp(() => { hasConstraint = ReadForeignKeyConstraint(cnn); });
                    trace.TraceInformation(Resources.DbHasForeignKeyConstraint, hasConstraint);
                    DBsWithForeignKeyConstraintCheck.Add(dbData, hasConstraint);
                }
                catch (Exception e)
                {
                    trace.TraceWarning(Resources.AnErrorOccurredWhenCheckingTheExistenceOfTheForeignKeyConstraint, e);
                }
            }
            return hasConstraint;
        }


        /// <summary>
        /// One attempt: it begins a transaction, copies each source table to the destination with
        /// the same index, and commits, setting result to true. On failure it either returns with
        /// result still false, so the caller tries again, or it rethrows.
        /// </summary>
        private void WriteToDB(
            SqlConnection cnn, DataTable[] sourceTables, string[] destinationTables, SqlBulkCopyOptions sqlBulkCopyOptions,
            ICancellationToken cancellationToken, ref bool result, ref int deadLockErrorCount, ref int sqlConnectionErrorCount)
        {
            SqlTransaction transaction = null;
            SqlBulkCopy sqlBulk = null;
            try
            {
                iicp(() =>
                {
                    transaction = cnn.BeginTransaction(Resources.BulkCopy);
                    sqlBulk = new SqlBulkCopy(cnn, sqlBulkCopyOptions, transaction);
                });

                try
                {
                    sqlBulk.BulkCopyTimeout = bulkCopyTimeout;
                    // Every 5000 copied rows the handler checks the token. Setting Abort makes
                    // WriteToServer stop with an exception, and the catch below turns it into a
                    // cancellation exception.
                    sqlBulk.NotifyAfter = 5000;
                    sqlBulk.SqlRowsCopied += (sender, a) =>
                        {
                            if (cancellationToken.IsCancellationRequested)
                                a.Abort = true;
                        };

                    // Only having more sources than destinations is rejected; extra destination
                    // names are ignored, so two tables and three names copy two tables.
                    if (sourceTables.GetLength(0) > destinationTables.GetLength(0)) throw new ArgumentOutOfRangeException(Resources.WrongNumberOfTables, destinationTables.GetLength(0), Resources.NumberOfTablesBaseOnTheDestinations);

                    for (int i = 0; i < sourceTables.GetLength(0); i++)
                    {
                        sqlBulk.DestinationTableName = destinationTables[i];
                        iicp(() => sqlBulk.WriteToServer(sourceTables[i]));
                    }
                    // Commit happens once after all tables, so a failure on any table loses every
                    // table written in this attempt.
                    iicp(transaction.Commit);
                    result = true;
                }
                catch (Exception ex)
                {
                    // A cancel wins over the retry logic: no counting or rollback call happens,
                    // and the uncommitted transaction is left to the disposal in finally.
                    cancellationToken.ThrowIfCancellationRequested();
                    bool needRethrow = false;
                    // Every failure counts once here, whatever its type; a deadlock (error 1205)
                    // counts a second time below.
                    deadLockErrorCount++;
                    trace.TraceError(Resources.ExceptionOnBulkCopyActivity, ex.GetType(), ex.Message, deadLockErrorCount);
                    try
                    {
                        // If Rollback itself fails with InvalidOperationException, the failure is
                        // counted, and after more than three across attempts the original
                        // exception is rethrown. Any other rollback exception is logged and
                        // replaces the original.
                        iicp(transaction.Rollback);
                    }
                    catch (InvalidOperationException ioex)
                    {
                        sqlConnectionErrorCount++;
                        trace.TraceError(Resources.ExceptionWhenPerformingTransactionRollback, ioex.GetType(), ioex.Message);
                        if (sqlConnectionErrorCount > 3)
                        {
                            needRethrow = true;
                        }
                    }
                    catch (Exception otherEx)
                    {
                        trace.TraceError(Resources.ExceptionOnRollbackOperation, otherEx.GetType(), otherEx.Message);
                        if (otherEx.GetType() == typeof(COMException))
                        {
                            trace.TraceError(Resources.If.ToString() + deadLockErrorCount + Resources.Iiiiii + (otherEx as COMException)?.ToString());
                        }
                        else
                        {
                            trace.TraceError(Resources.If1.ToString() + deadLockErrorCount + Resources.Iiiiii + otherEx?.ToString());
                        }
                        if (otherEx.GetType() == typeof(SqlException))
                        {
                            trace.TraceError(Resources.If2, (otherEx as SqlException).Number, deadLockErrorCount.ToString(),(otherEx as SqlException).ToString());
                        }
                        throw;
                    }
                    // A bare throw here rethrows the bulk copy exception ex, not the rollback one.
                    if (needRethrow)
                    {
                        throw;
                    }
                    else
                    {
                        // Only a SqlException can lead to another attempt; every other type is
                        // rethrown after rollback. Example with limit 3 and a non-deadlock SQL
                        // error every time: counter 1 and 2 return for another try, and 3
                        // rethrows, so three attempts in all.
                        if (ex.GetType() == typeof(SqlException))
                        {
                            trace.TraceError(Resources.If + deadLockErrorCount.ToString() + Resources.Iiiiii + ex.Message + Resources.SqlCode + (ex as SqlException).Number);
                            if ((ex as SqlException).Number == 1205)
                            {
                                deadLockErrorCount++;
                                trace.TraceError(Resources.IiiiiiIfDeadlockSituationDetected + deadLockErrorCount);
                            }
                            // Error 1105 is rethrown at once, whatever the counter says.
                            if ((ex as SqlException).Number == 1105)
                            {
                                trace.TraceError(Resources.YouDoNotHaveADatabaseFileGrowthSpaceForTheTransactionToSucceed + ex.Message);
                                throw;
                            }
                            else
                            {
                                // Retries stop once the counter reaches or passes the limit, so
                                // a deadlock's double step cannot skip over it. With limit 3, a
                                // deadlock followed by another deadlock gives 2 then 4.
                                if (deadLockErrorCount >= this.deadLockErrorCount)
                                {
                                    throw;
                                }
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            finally
            {
                // Runs after success, retry or rethrow. It closes the bulk copy, then disposes the
                // transaction; disposing one that was never committed rolls it back.
                if (sqlBulk != null)
                    iicp(sqlBulk.Close);
                if (transaction != null)
                    iicp(transaction.Dispose);
            }
        }

        /// <summary>
        /// Same field as OperationTimeout, so setting either one changes both.
        /// </summary>
        public int BulkCopyTimeout
        {
            get { return bulkCopyTimeout; }
            set { bulkCopyTimeout = value; }
        }

        public int BatchSize
        {
            get { return batchSize; }
            set { batchSize = value; }
        }

        public int DeadLockErrorCount
        {
            get { return deadLockErrorCount; }
            set { deadLockErrorCount = value; }
        }

        public bool DeleteOldRecs
        {
            get { return deleteOldRecs; }
            set { deleteOldRecs = value; }
        }

        public int StoreRecDays
        {
            get { return storeRecDays; }
            set { storeRecDays = value; }
        }

        public int StoreRecBlockSize
        {
            get { return storeRecBlockSize; }
            set { storeRecBlockSize = value; }
        }

        /// <summary>
        /// Cache key for the constraint check. Equality and hash both ignore the case of server and
        /// database name, so connections that differ only in casing share one entry.
        /// </summary>
        private sealed class DBData
        {
            internal string DBName { get; set; }
            internal string Server { get; set; }

            public override bool Equals(object obj)
            {
                var other = obj as DBData;
                if (other == null)
                    return false;
                return Equals(other);
            }

            public bool Equals(DBData other)
            {
                return other.Server.Equals(Server, StringComparison.CurrentCultureIgnoreCase)
                    && other.DBName.Equals(DBName, StringComparison.CurrentCultureIgnoreCase);
            }

            public override int GetHashCode()
            {
                return Server.ToLower().GetHashCode() ^ DBName.ToLower().GetHashCode();
            }
        }
    }

}
