/*
 * Copies DataTables into SQL Server tables with SqlBulkCopy inside one transaction per attempt. A
 * failed attempt is rolled back, and the whole write is retried on SQL errors until the error
 * count reaches DeadLockErrorCount. Before each attempt it finds out whether the database has
 * read-committed snapshot isolation. That answer is cached per server and database pair in a
 * static dictionary shared by all instances. When the setting is on, CheckConstraints is added to
 * the copy options. Errors other than SQL errors, and a full transaction log, are rethrown at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;

namespace Ellavan.Common.StateInTimeUpload
{
	public class SQLBulkCopyManager
	{
		private SqlConnection _dbConnection;
		private bool _deleteOldRecs;
		/// <summary>
		/// The chained constructor stores the connection first, and then the given timeout replaces
		/// the 300-second default.
		/// </summary>
		public SQLBulkCopyManager(SqlConnection connection, int operationTimeout)
			: this(connection)
		{
			OperationTimeout = operationTimeout;
		}

		private int _bulkCopyTimeout = 300;
		private int _batchSize = 4000;
		private int _deadLockErrorCount = 3;
		private int _storeRecDays = -1;
		private int _storeRecBlockSize = 50000;
		/// <summary>
		/// Static, so the setting is read once per server and database for the life of the process,
		/// across all instances.
		/// </summary>
		private static readonly Dictionary<ServerDatabaseKey, bool> _rcsiDict = new Dictionary<ServerDatabaseKey, bool>();

		/// <summary>
		/// Reads and writes the same field as BulkCopyTimeout.
		/// </summary>
		public int OperationTimeout
		{
			get { return _bulkCopyTimeout; }
			set { _bulkCopyTimeout = value; }
		}

		public SQLBulkCopyManager(SqlConnection connection)
		{
			_dbConnection = connection;
		}

		/// <summary>
		/// Returns true only when the scalar parses as an integer greater than zero. A missing row
		/// or any other value gives false.
		/// </summary>
		private static bool CheckRCSI(SqlConnection connection)
		{
			string sql = "select is_read_committed_snapshot_on from sys.databases where name = @name";

			connection.KeepConnectionOpen();
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@name", connection.Database);
                var res = cmd.ExecuteScalar();
                if (res != null && int.TryParse(res.ToString(), out int numRes)) {
                    return numRes > 0;
                }
            }
			return false;
		}

		public void WriteToDatabase(DataTable[] Tables, string[] destinations)
		{
			ServerDatabaseKey _dbNameId = null;
			// Counts failed attempts. A deadlock (1205) adds a second increment. With the default
			// limit of 3, two deadlocks end the retries (1→2, then 3→4), while three other SQL
			// errors are needed (1, 2, 3).
			int erCnt = 0;
			// Counts rollbacks that fail with InvalidOperationException. The fourth such failure
			// rethrows the copy error.
			int erCnt2 = 0;
			bool _isRCSI;

			bool _bContinue = false;

			while (_bContinue == false)
			{
				// open database connection
				this._dbConnection.KeepConnectionOpen();
				SqlBulkCopyOptions option = SqlBulkCopyOptions.Default;
				// check RCSI
				try
				{
					ServerDatabaseKey dbNameId = new ServerDatabaseKey();
					dbNameId.SetDatabase(_dbConnection.DataSource);
					dbNameId.SetServer(_dbConnection.Database);

					_dbNameId = dbNameId;
					// The key is rebuilt on every attempt, but the database is queried only on a
					// cache miss.
					if (!_rcsiDict.TryGetValue(_dbNameId, out _isRCSI))
					{
						Trace.TraceInformation("Checking RCSI for database {0} on {1}", _dbConnection.Database, _dbConnection.DataSource);
						_isRCSI = CheckRCSI(_dbConnection);
						Trace.TraceInformation("RCSI is {0}", _isRCSI);
						_rcsiDict.Add(_dbNameId, _isRCSI);
					}
					if (_isRCSI)
						option = option | SqlBulkCopyOptions.CheckConstraints;
				}
				catch (Exception exc)
				{
					// A failed check is only logged, and the copy goes ahead with the options
					// built so far.
					Trace.TraceWarning("RCSI Check failure: {0}", exc);
				}

				// start transaction
				using (var transaction = this._dbConnection.BeginTransaction("SqlBulkCopy"))
				{
					// BULK COPY
					using (var bulkCopy = new SqlBulkCopy(this._dbConnection, option, transaction))
					{
						try
						{
							bulkCopy.BulkCopyTimeout = this._bulkCopyTimeout;
							// Table i goes to destinations[i]. Extra destinations are ignored, but
							// more tables than destinations is an error. That error is non-SQL, so
							// it is rethrown after the rollback.
							if (Tables.GetLength(0) <= destinations.GetLength(0))
							{
								for (int i = 0; i < Tables.GetLength(0); i++)
								{
									bulkCopy.DestinationTableName = destinations[i];
									bulkCopy.WriteToServer(Tables[i]);
								}
							}
							else
								throw new Exception("Quantity of Tables is greater than quantity of desinations");

							// The commit comes after every table is written, so an attempt writes
							// all tables or none.
							transaction.Commit();
							_bContinue = true;
						}
						catch (Exception ex)
						{
							erCnt++;
							Trace.TraceError($"Error type: {ex.GetType()}\nmessage: {ex.Message}\nstack trace: {erCnt}");
							try
							{
								transaction.Rollback();
							}
							catch (InvalidOperationException ioEx)
							{
								erCnt2++;
								Trace.TraceError($"Error type: {ioEx.GetType()}\nmessage: {ioEx.Message}");
								if (erCnt2 > 3)
								{
									throw ex;
								}
							}
							catch (Exception exc)
							{
								Trace.TraceError($"Error type: {exc.GetType()}\nmessage: {exc.Message}");
								if (exc.GetType().Name == "COMException")
								{
									Trace.TraceError("DEBUG STATE [" + erCnt.ToString() + "] exc=[System.Runtime.InteropServices.COMException]" + ((System.Runtime.InteropServices.COMException)exc).ToString());
								}
								else
								{
									Trace.TraceError("DEBUG STATE [" + erCnt.ToString() + "] exc=[" + exc.ToString());
								}
								if (exc.GetType().Name == "SqlException")
								{
									Trace.TraceError("SQL SERVER ERROR NUMBER={0} on Stage=[{1}] and Exception=[{2}]", ((SqlException)exc).Number, erCnt.ToString(), ((SqlException)exc).ToString());
								}
								// A rollback failure of any other type rethrows the rollback
								// exception, not the copy error.
								throw exc;
							}

							if (ex.GetType().Name == "SqlException")
							{
								Trace.TraceError($"DEBUG STATE [{erCnt}] exc=[{((SqlException)ex).Number}] SqlErr=[{((SqlException)ex).ToString()}");
								if (((SqlException)ex).Number == 1205)
								{
									erCnt++;
									Trace.TraceError("Transaction deadlock on SQLBulkCopy packet. Try#" + erCnt.ToString());
								}
								// The trace message below labels this number as a full transaction
								// log. It ends the write with no retry.
								if (((SqlException)ex).Number == 1105)
								{
									Trace.TraceError("SqlServer transaction log is full. ex=" + ((SqlException)ex).ToString());
									throw ex;
								}
							}

							// SQL errors loop back for a new attempt until erCnt reaches
							// _deadLockErrorCount. Any other error is rethrown after the rollback.
							if (ex.GetType().Name == "SqlException")
							{
								if (this._deadLockErrorCount <= erCnt)
								{
									throw ex;
								}
							}
							else
							{
								throw ex;
							}
						}

					} // BULK COPY
				}
			}
		}

		/// <summary>
		/// Same backing field as OperationTimeout, so setting either one changes the timeout used
		/// by the next attempt.
		/// </summary>
		public int BulkCopyTimeout
		{
			get { return _bulkCopyTimeout; }
			set { _bulkCopyTimeout = value; }
		}

		public int BatchSize
		{
			get { return _batchSize; }
			set { _batchSize = value; }
		}

		public int DeadLockErrorCount
		{
			get { return _deadLockErrorCount; }
			set { _deadLockErrorCount = value; }
		}

		public bool DeleteOldRecs
		{
			get { return _deleteOldRecs; }
			set { _deleteOldRecs = value; }
		}

		public int StoreRecDays
		{
			get { return _storeRecDays; }
			set { _storeRecDays = value; }
		}

		public int StoreRecBlockSize
		{
			get { return _storeRecBlockSize; }
			set { _storeRecBlockSize = value; }
		}

		/// <summary>
		/// Dictionary key for the RCSI cache. Equality ignores case, and the hash lowercases both
		/// parts, so keys that differ only in case land in the same entry. Both parts must be set
		/// before the key is used, because Equals and GetHashCode call methods on them.
		/// </summary>
		private sealed class ServerDatabaseKey
		{
			private string _server;
			private string _database;

			internal string GetServer()
			{
				return _server;
			}

			internal void SetServer(string value)
			{
				_server = value;
			}

			internal string GetDatabase()
			{
				return _database;
			}

			internal void SetDatabase(string value)
			{
				_database = value;
			}

			public override bool Equals(object obj)
			{
				ServerDatabaseKey other = obj as ServerDatabaseKey;
				if (other == null)
				{
					return false;
				}
				return IsSameAs(other);
			}

			/// <summary>
			/// Expects a non-null argument. Equals provides that check before calling it.
			/// </summary>
			public bool IsSameAs(ServerDatabaseKey other)
			{
				return other.GetDatabase().Equals(GetDatabase(), StringComparison.CurrentCultureIgnoreCase)
					&& other.GetServer().Equals(GetServer(), StringComparison.CurrentCultureIgnoreCase);
			}

			public override int GetHashCode()
			{
				return GetDatabase().ToLower().GetHashCode() ^ GetServer().ToLower().GetHashCode();
			}
		}
	}
}
