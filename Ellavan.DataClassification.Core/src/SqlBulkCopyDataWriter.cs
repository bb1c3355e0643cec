/*
 * Writes a set of DataTables to SQL Server through one SqlBulkCopy inside a single transaction,
 * sending each table to the destination named by its TableName and matching columns by name.
 * InsertBulkCopy resets the shared cancellation source and then runs the copy. Cancel, called
 * while a copy runs, makes the loop stop before the next table without committing. Any failure is
 * logged, rolled back and rethrown, so either every table is committed or none is.
 */
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Ellavan.DataClassification.Core
{
    internal class SqlBulkCopyDataWriter : ISqlBulkCopyDataWriter
    {
        #region Constructors

        public SqlBulkCopyDataWriter(DataDiscoveryCoreConfiguration configuration, ILogWriter logWriter)
        {
            this.configuration = configuration;
            this.logWriter = logWriter;
        }
        #endregion

        #region ISqlBulkCopyDataWriter

        public void InsertBulkCopy(SqlConnection connection, IEnumerable<System.Data.DataTable> dataTables)
        {
            InitialiazeCancellationSource();
            BulkCopyDataTables(connection, dataTables);
        }

        public void Cancel()
        {
            _cancellationSource.Cancel();
        }
        #endregion

        #region private methods

        private ILogWriter LogWriter => this.logWriter;

        private DataDiscoveryCoreConfiguration Configuration => this.configuration;

        private void InitialiazeCancellationSource()
        {
            this._cancellationSource.Reset();
        }

        private void BulkCopyDataTables(SqlConnection connection, IEnumerable<System.Data.DataTable> dataTables)
        {
            // The transaction is named after the class. The copy must commit it itself, because
            // leaving this using block without Commit disposes it uncommitted and rolls back its
            // work.
            using (var transaction = connection.BeginTransaction(nameof(SqlBulkCopyDataWriter)))
            {
                try
                {
                    BulkCopyTransaction(connection, transaction, dataTables);
                }
                catch (Exception ex)
                {
                    // Only the message is logged. The transaction is then rolled back, and the
                    // same exception is rethrown with its original stack.
                    LogWriter.TraceError(ex.Message);
                    transaction.Rollback();
                    throw;
                }
            }
        }

        private void BulkCopyTransaction(SqlConnection connection, SqlTransaction transaction, IEnumerable<System.Data.DataTable> dataTables)
        {
            using (var sqlBulkCopy = new SqlBulkCopy(connection, SqlBulkCopyOptions.Default, transaction))
            {
                // Batch size and timeout come from the matching settings and apply to every table
                // copied in this pass.
                sqlBulkCopy.BatchSize = this.Configuration.MatchingSettings.BulkCopyBatch;
                sqlBulkCopy.BulkCopyTimeout = this.Configuration.MatchingSettings.BulkCopyTimeout;

                foreach (var dataTable in dataTables)
                {
                    // Cancellation is checked only between tables, so a WriteToServer already
                    // running is not interrupted. Returning here skips Commit, so any tables
                    // already written are rolled back when the transaction is disposed.
                    if (_cancellationSource.IsCancellationRequested)
                    {
                        return;
                    }

                    SetColumnMappings(sqlBulkCopy, dataTable);
                    sqlBulkCopy.DestinationTableName = dataTable.TableName;
                    sqlBulkCopy.WriteToServer(dataTable);
                }
                // Commit runs once, after every table has been written. An empty sequence still
                // commits an empty transaction.
                transaction.Commit();
            }
        }

        private void SetColumnMappings(SqlBulkCopy sqlBulkCopy, System.Data.DataTable dataTable)
        {
            // The same SqlBulkCopy is reused for every table, so the previous table's mappings
            // must be cleared or they would also apply to this one.
            sqlBulkCopy.ColumnMappings.Clear();
            foreach (System.Data.DataColumn column in dataTable.Columns)
            {
                // Mapping by name lets the destination columns be in any order, but each source
                // column name must exist in the destination table.
                sqlBulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
            }
        }
        #endregion
        #region fields

        private readonly ILogWriter logWriter;
        private DataDiscoveryCoreConfiguration configuration;
        private readonly ICancellationSource _cancellationSource = new CancellationSource();
        #endregion

    }
}
