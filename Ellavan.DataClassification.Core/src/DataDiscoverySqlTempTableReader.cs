/*
 * Fills a session temp table with values inside one named SQL transaction, then hands that
 * transaction to a callback while the rows are still present. Read<T> opens the transaction; the
 * private Read creates the table, inserts the values in batches of 1000 through InsertBatch and
 * calls OnRead. On success the transaction commits; any exception is logged, rolled back and
 * rethrown. The string fields hold SQL texts, not names: TempTableName is the create statement,
 * NumColumn the drop, InputTableType the insert format, and InsertFilteredNumIntoTempTable the
 * transaction name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.CommonAPI.Common;

namespace Ellavan.DataClassification.Core
{
    class DataDiscoverySqlTempTableReader
    {
        SqlConnection _connection;
        
        DataDiscoveryConfiguration _configuration;
        
        ICancellationSource _cancellationSource;
        
        string _tempTableName;
        
        string _numColumn;
        
        string _inputTableType;
        
        string _insertFilteredNumIntoTempTable;
        
        /// <summary>
        /// Runs inside the open transaction after every batch is inserted, so the callback's
        /// queries see the filled table.
        /// </summary>
        Action<SqlTransaction> _onRead;
        readonly ILogWriter _logWriter;

        public DataDiscoverySqlTempTableReader(
            DataDiscoveryConfiguration configuration,
            ICancellationSource cancellationSource,
            SqlConnection connection,
            string tempTableName,
            string numColumn,
            string inputTableType,
            string insertFilteredNumIntoTempTable,
            Action<SqlTransaction> onRead,
            ILogWriter logWriter)
        {
            Configuration = configuration;
            CancellationSource = cancellationSource;
            Connection = connection;
            TempTableName = tempTableName;
            NumColumn = numColumn;
            InputTableType = inputTableType;
            InsertFilteredNumIntoTempTable = insertFilteredNumIntoTempTable;
            OnRead = onRead;
            _logWriter = logWriter;
        }
        SqlConnection Connection { get { return _connection; } set { _connection = value; } }
        DataDiscoveryConfiguration Configuration { get { return _configuration; } set { _configuration = value; } }
        ICancellationSource CancellationSource { get { return _cancellationSource; } set { _cancellationSource = value; } }
        string TempTableName { get { return _tempTableName; } set { _tempTableName = value; } }
        string NumColumn { get { return _numColumn; } set { _numColumn = value; } }
        string InputTableType { get { return _inputTableType; } set { _inputTableType = value; } }
        string InsertFilteredNumIntoTempTable { get { return _insertFilteredNumIntoTempTable; } set { _insertFilteredNumIntoTempTable = value; } }
        Action<SqlTransaction> OnRead { get { return _onRead; } set { _onRead = value; } }
        void CreateTemporaryTable(SqlTransaction transaction) { ExecuteCommand(transaction, TempTableName); }
        /// <summary>
        /// Each statement gets its own command with the configured timeout, and the creator is
        /// disposed when this method returns.
        /// </summary>
        void ExecuteCommand(SqlTransaction transaction, string sql)
        {
            using var sqlCommandCreator = new SqlCommandCreator();
            
            var sqlCommand = sqlCommandCreator.Create(Connection, sql, Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
            
            // SqlClient rejects a command on a connection that has a pending local transaction
            // unless that transaction is assigned to it.
            sqlCommand.Transaction = transaction;
            
            sqlCommand.ExecuteNonQuery();
        }
        void DropTemporaryTable(SqlTransaction transaction) { ExecuteCommand(transaction, NumColumn); }
        public void Read<T>(IEnumerable<T> item)
        {
            var itemL = item.ToList();

            // Empty input returns here without opening a transaction, creating the table or
            // calling OnRead.
            if (!itemL.Any()) { return; }
            
            using SqlTransaction sqlTransaction = Connection.BeginTransaction(InsertFilteredNumIntoTempTable);
            
            try
            {
                Read(sqlTransaction, itemL);
                
                sqlTransaction.Commit();
            }
            catch (Exception e)
            {
                // Only the message is traced. The rollback undoes the inserts, and rethrowing
                // leaves the original exception for the caller.
                _logWriter.TraceError(e.Message);
                
                sqlTransaction.Rollback();
                
                throw;
            }
        }
        public bool Read(IDataReader dataReader)
        {
            // Cancellation is checked before each row, so a caller looping until false stops as if
            // the rows had run out.
            if (CancellationSource.IsCancellationRequested) { return false; }
            
            var read = dataReader.Read();

            return read;
        }
        void Read<T>(SqlTransaction sqlTransaction, IEnumerable<T> itemEnumerable)
        {
            // The using declaration disposes this at the end of the method, whether it returns or
            // throws, and still inside the transaction, before the outer Commit or Rollback.
            using var acquiredFuncInvocation = new AcquiredFuncInvocation(() => { CreateTemporaryTable(sqlTransaction); },() => { DropTemporaryTable(sqlTransaction); });
            
            // This keeps each INSERT within SQL Server's limit of 1000 row values per VALUES list.
            // For example, 2500 values give three statements of 1000, 1000 and 500 rows.
            var itemParts = itemEnumerable.ToList().Batch(1000);
            
            foreach (var itemPart in itemParts) { InsertBatch(sqlTransaction, itemPart); }
            
            OnRead(sqlTransaction);
        }
        void InsertBatch<T>(SqlTransaction sqlTransaction, IEnumerable<T> itemEnumerable)
        {
            // For the values 3, 7 and 12, the argument becomes "(3),(7),(12)". Formatting that
            // into the caller's text gives INSERT INTO #num (num) VALUES (3),(7),(12).
            var argument = string.Join(",", itemEnumerable.Select((T x) => { return $"({x})"; }).ToArray());
            
            var sql = string.Format(InputTableType, argument);
            
            using var sqlCommandCreator = new SqlCommandCreator();
            
            var sqlCommand = sqlCommandCreator.Create(Connection, sql, Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
            
            sqlCommand.Transaction = sqlTransaction;
            
            sqlCommand.ExecuteNonQuery();
        }
    }
}
