/*
 * Imports event log files into SQL Server: Run walks the registered paths, registers each file
 * through spr_Event_Add, parses its lines into rows of three in-memory DataTables and flushes them
 * with SqlBulkCopy in batches. Each file's parent directory name identifies its source, and a
 * pending time-range delete for that source runs before the file is registered. Every flush runs
 * in one transaction that also updates newly seen computers, and most SQL errors are retried up to
 * a limit. The connection is held in a field that Run sets before any database helper runs, and
 * the user-name cache and known-computer set outlive a single Run. An optional progress bar
 * enables cancellation checks that end the import without an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

using System.Data;
using System.Data.SqlClient;

using EllaVanLib;
using RepositoryLib;
using ELMLib;

using System.DirectoryServices;


namespace EventManager
{
	public class DataBaseImporter
	{
		string tempPath;

		/// <summary>
		/// Caches resolved user names by SID, or by UNKNOW when a record has no SID, so each SID is
		/// looked up in the directory once per importer instance; it is never cleared.
		/// </summary>
		Hashtable tUserSids = new Hashtable();

		/// <summary>
		/// Builds the empty table schemas first; tempDir is passed to GzipFileSource for every file
		/// Run opens.
		/// </summary>
		public DataBaseImporter(string tempDir)
		{
			InitTables();
			this.tempPath = tempDir;
		}

		/// <summary>
		/// Seconds allowed for each SqlBulkCopy write.
		/// </summary>
		private int bulkCopyTimeout = 900;
		/// <summary>
		/// Counts parsed events, not rows, so TEventData can receive many more rows than this per
		/// flush.
		/// </summary>
		private int batchSize = 4000;
		/// <summary>
		/// Retry limit for BulkCopyData; a deadlock counts twice toward it.
		/// </summary>
		private int deadLockErrorCount = 5;

		private bool bDeleteOldRecs = false;
		private bool bWriteDescriptions = false;
		/// <summary>
		/// With bDeleteOldRecs, records written more than this many days before each file's parse
		/// starts are skipped.
		/// </summary>
		private int storeRecDays = -1;
		private int storeRecBLockSize = 50000;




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
			get { return bDeleteOldRecs; }
			set { bDeleteOldRecs = value; }
		}

		public bool WriteDescriptions
		{
			get { return bWriteDescriptions; }
			set { bWriteDescriptions = value; }
		}

		public int StoreRecDays
		{
			get { return storeRecDays; }
			set { storeRecDays = value; }
		}

		public int StoreRecBlockSize
		{
			get { return storeRecBLockSize; }
			set { storeRecBLockSize = value; }
		}

		/// <summary>
		/// Counts every parsed event since the last Run started, including events still unflushed
		/// when a run was cancelled, while Run's return value counts only flushed batches.
		/// </summary>
		public int TotalRecordsImported
		{
			get { return importedRecords; }
		}




		/// <summary>
		/// Paths in insertion order; Run's optional logs list is indexed in parallel with it.
		/// </summary>
		List<string> fileList = new List<string>();

		/// <summary>
		/// Paths are compared as exact, case-sensitive strings; a repeated path is only traced and
		/// skipped.
		/// </summary>
		public void AddLogPaths( ICollection<string> log_paths )
		{
			foreach( string logpath in log_paths )
			{
            	if( !fileList.Contains( logpath ) )
            	{
					fileList.Add( logpath );
				}
				else
				{
					Trace.TraceInformation( MessageTexts.LogPathDublicate(), logpath );
				}
			}
        }

		public void ClearLogPaths()
		{
			fileList.Clear();
		}

		static DateTime UnixEpoch() 
		{
			return new DateTime( 1970, 1, 1 );
		}

		/// <summary>
		/// Converts seconds since 1970-01-01, e.g. 86400 gives 1970-01-02 00:00; the result has
		/// Unspecified kind and Run compares it with a UTC cutoff.
		/// </summary>
		static DateTime UnixTime( uint time ) 
		{
			DateTime epoch = UnixEpoch();
			return epoch.AddSeconds( (double) time );
		}



		bool bDateFilter = false;
		DateTime bDate;
		DateTime eDate;

		public void SetDateFilter( DateTime bDate, DateTime eDate )
		{
			this.bDate = bDate;
			this.eDate = eDate;
			this.bDateFilter = true;
		}

		public void UnSetDateFilter()
		{
			this.bDateFilter = false;
		}


		/// <summary>
		/// Computers already queued for spr_ComputerAsset_Upd; never cleared, so each computer name
		/// is sent at most once per importer instance.
		/// </summary>
		Dictionary<string, bool> knownComputers = new Dictionary<string, bool>();

		/// <summary>
		/// Pending deletions keyed by source directory name, with Key as begin and Value as end
		/// time; Run performs an entry and removes it the first time it imports a file from that
		/// directory.
		/// </summary>
		Dictionary<string, KeyValuePair<DateTime, DateTime>> eventsToDelete = new Dictionary<string, KeyValuePair<DateTime,DateTime>>();

		public Dictionary<string, KeyValuePair<DateTime, DateTime>> EventsToDelete 
		{
			get { return eventsToDelete; }
			set { eventsToDelete = value; }
		}



		private DataTable tSourceTable, tAppTable, tDescTable;
		private string[] tablesNames;
		private DataTable[] dataTablesArray;
		private List<ComputerRecord> compParams;

		/// <summary>
		/// SqlBulkCopy without column mappings matches columns by position, so the column order
		/// must follow the destination tables; tablesNames and dataTablesArray pair by index and
		/// must keep the same order.
		/// </summary>
		private void InitTables()
		{
			tSourceTable = new DataTable( "TSourceTable" );
			tSourceTable.CaseSensitive = true;
			tSourceTable.Columns.Add( "ID", Type.GetType( "System.Int64" ) );
			tSourceTable.Columns.Add( "idEventMonitor", Type.GetType( "System.Int64" ) );
			tSourceTable.Columns.Add( "idFileSource", Type.GetType( "System.String" ) );
			tSourceTable.Columns.Add( "OSType", Type.GetType( "System.Int64" ) );
			tSourceTable.Columns.Add( "VersionMajor", Type.GetType( "System.Int64" ) );
			tSourceTable.Columns.Add( "VersionMinor", Type.GetType( "System.Int64" ) );
			tSourceTable.Columns.Add( "StoreName", Type.GetType( "System.String" ) );
			tSourceTable.Columns.Add( "logRecordNo", Type.GetType( "System.Int64" ) );
			tSourceTable.Columns.Add( "Workstation", Type.GetType( "System.String" ) );
			tSourceTable.Columns.Add( "UserName", Type.GetType( "System.String" ) );
			tSourceTable.Columns.Add( "UserDomain", Type.GetType( "System.String" ) );
			tSourceTable.Columns.Add( "EventTypeID", Type.GetType( "System.Int64" ) );
			tSourceTable.Columns.Add( "EventSourceID", Type.GetType( "System.String" ) );
			tSourceTable.Columns.Add( "LogEventID", Type.GetType( "System.Int64" ) );
			tSourceTable.Columns.Add( "EventCategoryID", Type.GetType( "System.String" ) );
			tSourceTable.Columns.Add( "WhenChanged", Type.GetType( "System.DateTime" ) );
			tSourceTable.Columns.Add( "WhenChangedLocal", Type.GetType( "System.DateTime" ) );
			tSourceTable.Columns.Add( "ObjectGUID", Type.GetType( "System.Int64" ) );
			tSourceTable.Columns.Add( "DC", Type.GetType( "System.String" ) );
			tSourceTable.Columns.Add( "DomainName", Type.GetType( "System.Int64" ) );
			tSourceTable.Columns.Add( "What", Type.GetType( "System.Int64" ) );
			tSourceTable.Columns.Add( "Who", Type.GetType( "System.String" ) );
			tSourceTable.Columns.Add( "When", Type.GetType( "System.Int64" ) );
			tSourceTable.Columns.Add( "ObjPath", Type.GetType( "System.String" ) );




			tAppTable = new DataTable( "TAppTable" );
			tAppTable.CaseSensitive = true;
			tAppTable.Columns.Add( "idEvent", Type.GetType( "System.Int64" ) );
			tAppTable.Columns.Add( "idEventMonitor", Type.GetType( "System.Int64" ) );
			tAppTable.Columns.Add( "idEventData", Type.GetType( "System.Int64" ) );
			tAppTable.Columns.Add( "data", Type.GetType( "System.String" ) );



			tDescTable = new DataTable( "TDescTable" );
			tDescTable.CaseSensitive = true;
			tDescTable.Columns.Add( "idEvent", Type.GetType( "System.Int64" ) );
			tDescTable.Columns.Add( "idEventMonitor", Type.GetType( "System.Int64" ) );
			tDescTable.Columns.Add( "Description", Type.GetType( "System.String" ) );



			compParams = new List<ComputerRecord>();

			tablesNames = new string[] { "TEventMonitor", "TEventData", "TEventDescription" };
			dataTablesArray = new DataTable[] { tSourceTable, tAppTable, tDescTable };
		}





		/// <summary>
		/// Empties all three tables and the pending computer list after each flush and at the end
		/// of Run, then forces a garbage collection.
		/// </summary>
		private void ClearTables()
		{
			foreach( DataTable t in dataTablesArray )
			{
				t.Rows.Clear();
			}
			compParams.Clear();
			GC.Collect();
		}

		private int StoreRecord( string idFileSource, DateTime bTime )
		{
			int result;

			using( SqlCommand iCommand = new SqlCommand( "spr_Event_Add", connection ) )
			{
				iCommand.CommandType = CommandType.StoredProcedure;
				iCommand.Parameters.Add( new SqlParameter( "@idFileSource", SqlDbType.NVarChar, 255 ) );
				iCommand.Parameters.Add( new SqlParameter( "@MonitorName", SqlDbType.NVarChar, 255 ) );
				iCommand.Parameters.Add( new SqlParameter( "@BTime", SqlDbType.DateTime ) );
				iCommand.Parameters.Add( new SqlParameter( "@BTimeLocal", SqlDbType.DateTime ) );
				iCommand.Parameters.Add( new SqlParameter( "@MonitorPlanUID", SqlDbType.UniqueIdentifier ) );


				iCommand.Parameters[ "@idFileSource" ].Value = idFileSource;
				iCommand.Parameters[ "@MonitorName" ].Value = string.Empty;
				iCommand.Parameters[ "@BTime" ].Value = bTime;
				iCommand.Parameters[ "@BTimeLocal" ].Value = bTime.ToLocalTime();
				iCommand.Parameters["@MonitorPlanUID"].Value = System.DBNull.Value;

				iCommand.Parameters.Add( new SqlParameter( "@id", SqlDbType.Int, 4 ) );
				iCommand.Parameters[ "@id" ].Direction = ParameterDirection.Output;

				iCommand.ExecuteNonQuery();

				int id = (int) iCommand.Parameters[ "@id" ].Value;

				result = id;
			}

			return result;
		}




		/// <summary>
		/// Updates every queued computer inside the caller's transaction, so a failed flush rolls
		/// these back with the bulk rows; the list is cleared only after all calls succeed, so a
		/// retried flush sends them again.
		/// </summary>
		private void BulkCopyData( SqlTransaction  transaction )
		{
			using( SqlCommand iCommand = new SqlCommand( "spr_ComputerAsset_Upd", connection, transaction  ) )
			{
				iCommand.CommandType = CommandType.StoredProcedure;
				iCommand.Parameters.Add( new SqlParameter( "@ComputerName", SqlDbType.NVarChar, 255 ) );
				iCommand.Parameters.Add( new SqlParameter( "@Domain", SqlDbType.NVarChar, 255 ) );
				iCommand.Parameters.Add( new SqlParameter( "@ComputerFlags", SqlDbType.Int ) );
				iCommand.Parameters.Add( new SqlParameter( "@OSType", SqlDbType.Int ) );
				iCommand.Parameters.Add( new SqlParameter( "@VersionMajor", SqlDbType.Int ) );
				iCommand.Parameters.Add( new SqlParameter( "@VersionMinor", SqlDbType.Int ) );

				foreach( ComputerRecord cp in compParams )
				{
					iCommand.Parameters[ "@ComputerName" ].Value = cp.ComputerName;
					iCommand.Parameters[ "@Domain" ].Value = cp.Domain;
					iCommand.Parameters[ "@ComputerFlags" ].Value = cp.OsFlags;
					iCommand.Parameters[ "@OSType" ].Value = cp.OsType;
					iCommand.Parameters[ "@VersionMajor" ].Value = cp.VersionMajor;
					iCommand.Parameters[ "@VersionMinor" ].Value = cp.VersionMinor;


					iCommand.ExecuteNonQuery();
				}

				compParams.Clear();
			}
		}




		/// <summary>
		/// Writes the three tables and the computer updates in one transaction; after a rollback
		/// the whole batch is retried from the DataTables, which still hold their rows.
		/// </summary>
		private void BulkCopyData()
		{
			int ADeadLockCount = 0;
			bool success = false;

			while( !success )
			{
				using( SqlTransaction  localTransaction = connection.BeginTransaction( "dataImport" ) )
				{
					try
					{
						using( SqlBulkCopy bulkCopy = new SqlBulkCopy( connection, SqlBulkCopyOptions.Default, localTransaction ) )
						{
							bulkCopy.BulkCopyTimeout = bulkCopyTimeout;

							// Each DataTable needs a destination name at the same index, so a
							// longer table array is rejected before anything is written.
							if( dataTablesArray.GetLength( 0 ) <= tablesNames.GetLength( 0 ) )

								for( int index = 0; index < dataTablesArray.GetLength( 0 ); index++ )
								{
									bulkCopy.DestinationTableName = tablesNames[ index ];
									bulkCopy.WriteToServer( dataTablesArray[ index ] );

									// A cancel here throws a non-SQL exception, which rolls back
									// and is not retried.
									if( null != pBar ) CheckForCancel();

								}
							else
								throw( new Exception( "Invalid number of SQL tables to write" ) );

							BulkCopyData( localTransaction );

							localTransaction.Commit();

							success = true;
						}
					}
					catch( Exception e )
					{
						// Every failure counts once here, and a deadlock adds a second count
						// below.
						ADeadLockCount++;

						Trace.TraceError( "BulkCopyData transaction has failed reason:", e );

						try
						{
							// If the rollback itself fails, that exception ends the import.
							localTransaction.Rollback();
						}
						catch( Exception exc )
						{
							Trace.TraceError( "LocalTransaction rolledback fail reason:", exc );
							throw;
						}

						SqlException sqlErr = e as SqlException;

						if( null != sqlErr )
						{
							Trace.TraceError( "SQLException was catched:", sqlErr );

							// 1205 - Transaction (Process ID XX) was deadlocked on lock resources
							// with another process and has been chosen as the deadlock victim.
							// Rerun the transaction.
							if( sqlErr.Number == 1205 )
							{
								ADeadLockCount++;
								Trace.TraceError( "BulkCopyData Transaction deadlock N " + ADeadLockCount.ToString() );
							}

							// 1105 - Database log file is full. Back up the transaction log
							// for the database to free up some log space.
							if( sqlErr.Number == 1105 )
							{
								// A full transaction log is not retried; the original exception is
								// rethrown at once.
								Trace.TraceError( "DataBase log file is full. " + sqlErr );
								throw;
							}
						}

						// SQL errors are retried until the error limit is reached,
						// any other error ends the import
						if( null != sqlErr )
						{
							// With the default limit of 5, repeated deadlocks reach counts 2, 4
							// and then 6, so the third deadlock is rethrown, while other SQL
							// errors are rethrown on the fifth failure.
							if( ADeadLockCount >= deadLockErrorCount )
							{
								throw;
							}
						}
						else
						{
							throw;
						}

					}
				}

			}
		}

		int importedRecords;

		public int Run( SqlConnection connection )
		{
			int result = Run( connection, null );
			return result;
		}

		/// <summary>
		/// Parses every registered file in order and returns the number of events flushed; logs,
		/// when given, must hold a store name for each file index, and after a user cancel any
		/// exception is swallowed and the count flushed so far is returned.
		/// </summary>
		public int Run( SqlConnection connection, List<string> logs )
		{
			importedRecords = 0;
			int imported = 0;
			int result = 0;

			int k = 0;
			if( null == connection ) throw new ArgumentNullException();

			// Kept in a field because StoreRecord, DeleteRecordsInRange and both BulkCopyData
			// overloads use it.
			this.connection = connection;

			RepositoryLib.NewEventLogRecord rec;

			try
			{
				if( fileList.Count > 0 )
				{
					if( null != pBar )
					{
						pBar.ShowTitle( MessageTexts.ImportingDataMsg() );
						pBar.ShowProgress( 0, string.Empty );
						// Each file's progress runs from 0 to 100, matching the hundred steps
						// computed from the stream length below.
						pBar.max = 100;
						curLogCount = 0;
					}

					Trace.TraceInformation( "Deleting old data \r\n" );

					for( k = 0; k < fileList.Count; k++ )
					{
						try
						{
							if( null != pBar )
							{
								CheckForCancel();
								curLogCount++;
								pBar.ShowTitle( string.Format( MessageTexts.ImportingDataMsg2(), curLogCount.ToString(), fileList.Count.ToString() ) );
								pBar.ShowProgress( 0, MessageTexts.OpeningCompressingFile() );
							}


							// For a path ending in Src/ev.gz, pn is Src and idFileSource is
							// Src#ev.gz; pn is the key for EventsToDelete and the source passed to
							// spr_Event_Add.
							string fileSource = Path.GetFileName( fileList[ k ] );
							string pn = Path.GetFileName( Path.GetDirectoryName( fileList[ k ] ) );
							string originalPn = pn;
							string idFileSource = pn + "#" + fileSource;

							string monitor_name;
							uint btime;         
							uint filesize;   
							DateTime mtime;     
							DateTime storagetime;

							// The parse supplies the store name and mtime used below; a name it
							// rejects ends the whole Run with an ArgumentException.
							if( !SafeRepository.ParseEventFileName( idFileSource, originalPn, out monitor_name, out btime, out mtime, out filesize, out storagetime ) )
							{
								throw( new ArgumentException( originalPn, idFileSource ) );
							}


							// The deletion runs before this file is registered and its rows are
							// written, so the new rows are not removed; removing the key keeps
							// later files from the same directory from repeating it.
							if( eventsToDelete.ContainsKey( pn ) )
							{
								DeleteRecordsInRange( pn, eventsToDelete[ pn ].Key, eventsToDelete[ pn ].Value );
								eventsToDelete.Remove(pn);
							}

							int nMonitorID = StoreRecord( pn, mtime );

							// A supplied logs list replaces the parsed store name, indexed by the
							// file position k.
							if( null != logs )
							{
								pn = Path.GetFileName(Path.GetDirectoryName(fileList[k]));
								Tracer.TraceInfo(20,(k.ToString() + " : " + fileSource + " : "+ logs[k]));
								monitor_name = logs[k];
							}
							monitor_name = monitor_name.Replace("Change Auditor","Change Auditor");
							// Derives the RecordCache file beside the log: ab.cd.gz gives
							// ab.0.tmp, and a name with no inner dot such as ab.gz also gives
							// ab.0.tmp.
							string tempFile = Path.GetFileNameWithoutExtension( fileList[ k ] );
							if( tempFile.IndexOf( '.' ) > 0 )
							{
								tempFile = tempFile.Substring( 0, tempFile.IndexOf('.') ) + ".0.tmp";
							}
							else
							{
								tempFile = tempFile + ".0.tmp";
							}

							tempFile = Path.Combine(Path.GetDirectoryName(fileList[k]), tempFile);

							compressedFileReader = new GzipFileSource(fileList[k], tempPath);
							log_reader = new StreamReader( compressedFileReader.OpenStream() );

							if( null != pBar )
							{
								lineProcessed = 0;
								// One progress step per hundredth of the stream; for a stream
								// under 100 bytes this is zero, and every line advances progress.
								deltaLines = log_reader.BaseStream.Length / 100;
								deltaCounter = 0;
								pBar.ShowProgress( MessageTexts.ParsingData() );
							}

							ADChangeSecure acs = new ADChangeSecure();
							string strADName = string.Empty;
							string strDomainName = string.Empty;

							// If the domain parameters cannot be read, the SID string is stored as
							// the user name instead of being resolved.
							bool domainParametersRead = true;
							try
							{
								AD_Utils.GetDomainParameters( System.Environment.UserDomainName.ToString(), ref strADName, ref strDomainName );
							}
							catch
							{
								domainParametersRead = false;
							}

							// Cutoff for bDeleteOldRecs: now minus StoreRecDays days, converted to
							// UTC to compare with record times.
							DateTime bad = DateTime.Now;
							bad = bad.AddDays(-1*StoreRecDays);
							DateTime autobad = bad.ToUniversalTime();

							Tracer.TraceInfo(0, string.Format("Parsing {0} log index {1}", pn, monitor_name));

							using (RecordCache ir = new RecordCache(tempFile)) 
							{

								while (!log_reader.EndOfStream)
								{

									string log_line = log_reader.ReadLine();

									rec = ParseRecord(log_line);

									DateTime _TimeWritten = UnixTime( rec.TimeWritten );





									if( bDeleteOldRecs && _TimeWritten < autobad )
									{
										continue;
									}

									KeyValuePair<string,uint> dkey = new KeyValuePair<string,uint>(rec.EventSource,rec.EventID);

									// Looks up the cached entry for this source and event ID; its
									// text, with the word Description removed, builds the full
									// description only when descriptions are enabled.
									ParsedRecord aed = ir.GetRecord( dkey );

									if( null != aed && WriteDescriptions )
									{
										rec.CreateFullDescription( aed.Value.Replace( "Description" , string.Empty ) );
									}

									if( null != pBar )
									{
										CheckForCancel();

										// Progress advances once the stream has moved at least
										// deltaLines bytes since the last step.
										if( ( log_reader.BaseStream.Position - deltaCounter ) >= deltaLines )
										{
											lineProcessed++;
											deltaCounter = log_reader.BaseStream.Position;
											pBar.ShowProgress( lineProcessed );
										}
									}

									DataRow dataRow = tSourceTable.NewRow();
									// importedRecords keeps counting across files and batches
									// within one Run, so ID with idEventMonitor links this row to
									// its TEventData and TEventDescription rows.
									dataRow[ "ID" ] = importedRecords;
									dataRow[ "idEventMonitor" ] = nMonitorID;
									dataRow[ "OSType" ] = rec.OSType;
									dataRow[ "VersionMajor" ] = rec.VersionMajor;
									dataRow[ "VersionMinor" ] = rec.VersionMinor;
									dataRow[ "StoreName" ] = monitor_name;


									try
									{
										// Record numbers above Int32.MaxValue are stored as
										// negative offsets from UInt32.MaxValue, e.g. 4294967290
										// becomes -5; if the expression throws, 3 is stored.
										dataRow[ "logRecordNo" ] = rec.RecordNumber > Int32.MaxValue ? -( UInt32.MaxValue - rec.RecordNumber ) : rec.RecordNumber;
									}
									catch
									{
										dataRow[ "logRecordNo" ] = 3;
									}

									dataRow[ "Workstation" ] = rec.Computer;

									string user = rec.UserName;
									string userDomain = rec.UserDomain;

									if( string.IsNullOrEmpty( userDomain ) )
										userDomain = "UNKNOW";

									// A record without a user name is resolved by SID and the
									// result is cached; a lookup that returns nothing sets both
									// user and domain to UNKNOW.
									if( string.IsNullOrEmpty( user ) )
									{
										string sid = string.IsNullOrEmpty( rec.Sid ) ? "UNKNOW" : rec.Sid;

										if( !tUserSids.ContainsKey( sid ) )
										{
											user = domainParametersRead ? acs.GetNameBySID( rec.Sid, strADName ) : sid;
											if( string.IsNullOrEmpty( user ) ) user = userDomain = "UNKNOW";

											tUserSids.Add( sid, user );
										}
										else
										{
											user = (string) tUserSids[ sid ];
										}
									}

									if( user.Contains( "\\" ) )
									{
										userDomain = user.Split( '\\' )[ 0 ];
										user = user.Split( '\\' )[ 1 ];
									}

									// After the UNKNOW default above, the domain can be empty here
									// only when the split gave an empty first part; then the
									// current Active Directory domain is used.
									if( string.IsNullOrEmpty( userDomain ) )
										userDomain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain().Name;


									dataRow[ "UserName" ] = user;
									dataRow[ "UserDomain" ] = userDomain;
									dataRow[ "EventTypeID" ] = rec.EventType;
									dataRow[ "EventSourceID" ] = rec.EventSource;
									dataRow[ "LogEventID" ] = rec.EventID;
									dataRow[ "EventCategoryID" ] = rec.EventCategory;
									dataRow[ "WhenChanged" ] = _TimeWritten;
									dataRow[ "WhenChangedLocal" ] = _TimeWritten.ToLocalTime();

									// Hook for subclasses to fill further columns, such as DC or
									// ObjPath, before the row is added; the base version leaves
									// them DBNull.
									FillAdvancedRows(dataRow, rec);

									tSourceTable.Rows.Add( dataRow );


									int stringCount = 0;

									// Each insertion string becomes one TEventData row, numbered
									// from 0 in idEventData.
									foreach( string str in rec.Strings )
									{

										DataRow tRow = tAppTable.NewRow();
										tRow[ "idEvent" ] = importedRecords;
										tRow[ "idEventMonitor" ] = nMonitorID;
										tRow[ "idEventData" ] = stringCount++;

										string dataStr = str;

										if( !String.IsNullOrEmpty( str ) )
										{
											// TEventMonitor.InsertionStrings should be nvarchar(4000) for a long time, 
											// but here is some ugly code, which allow long strings to be inserted into TEventData
											if( str.Length >= 4000 )
											{
												// A 5000-character string, for example, is stored as
												// its first 3995 characters plus three dots, 3998 in
												// all.
												dataStr = str.Remove( 3995 ) + "...";
											}
										}

										// The placeholders $0 and $0$0 are stored as a dash.
										if( dataStr.Equals( "$0" ) || dataStr.Equals( "$0$0" ) )
										{
											dataStr = "-";
										}

										tRow[ "data" ] = dataStr;

										tAppTable.Rows.Add( tRow );
									}

									if( WriteDescriptions )
									{
										DataRow dscRow = tDescTable.NewRow();
										dscRow[ "idEvent" ] = importedRecords;
										dscRow[ "idEventMonitor" ] = nMonitorID;
										dscRow[ "Description" ] = rec.FullDescription;
										tDescTable.Rows.Add( dscRow );
									}


									// Only the first record from a computer name queues an asset
									// update, which uses the long computer name when present.
									if( !knownComputers.ContainsKey( rec.Computer ) )
									{
										knownComputers.Add( rec.Computer, true );

										ComputerRecord computer = new ComputerRecord();
										computer.ComputerName = string.IsNullOrEmpty( rec.LongCompName ) ? rec.Computer : rec.LongCompName;
										computer.VersionMajor = (int) rec.VersionMajor;
										computer.VersionMinor = (int) rec.VersionMinor;
										computer.Domain = rec.Domain;
										// OsFlags keeps the full OSType only when it contains all
										// bits of the Client flag or all bits of the Server flag,
										// and is 0 otherwise.
										computer.OsFlags = ( rec.OSType & (uint) AuditComputerOS.Client ) == (uint) AuditComputerOS.Client ||
											( rec.OSType & (uint) AuditComputerOS.Server ) == (uint) AuditComputerOS.Server
												? (int) rec.OSType
												: 0;
										computer.OsType = (int) rec.OSType;
										compParams.Add( computer );
									}

									imported += 1;
									importedRecords += 1;

									// After a flush, ClearTables drops the written rows and the
									// pending computers before parsing resumes.
									if( imported >= batchSize )
									{
										if( null != pBar )
										{
											CheckForCancel();
											pBar.ShowProgress( MessageTexts.WritingData() );
										}
										BulkCopyData();
										ClearTables();

										result += imported;
										imported = 0;

										if( null != pBar ) pBar.ShowProgress( MessageTexts.ParsingData() );
									}
								}
							}
						}
						finally
						{
							if( null != log_reader ) log_reader.Close();
							if( null != compressedFileReader ) compressedFileReader.Close2();
						}
					}

					// the rest of rows
					if( imported != 0 )
					{
						if( null != pBar )
						{
							CheckForCancel();
							pBar.ShowTitle( MessageTexts.WritingData() );
						}

						// Final flush; the tables are cleared in the finally block.
						BulkCopyData();
						result += imported;
					}
				}
				else
				{
					Trace.TraceInformation( "fileList.Count <0" );
				}
			}
			catch( Exception )
			{
				// CheckForCancel throws to stop the run; while bCancel is set, any exception is
				// swallowed and the partial result is returned.
				if( !bCancel ) throw;
			}
			finally
			{
				ClearTables();
			}

			return result;
		}

		/// <summary>
		/// Calls spr_Events_DelInTimeRange for one source and time range on Run's connection; the
		/// procedure's return code is only traced.
		/// </summary>
		private void DeleteRecordsInRange( string idFilesource, DateTime beginTime, DateTime endTime )
		{
			using( SqlCommand iCommand = new SqlCommand( "spr_Events_DelInTimeRange", connection ) )
			{
				iCommand.CommandType = CommandType.StoredProcedure;
				iCommand.CommandTimeout = 172800; //This timeout has to be like two days long, because
												  //this stored procedure is meant for deleting large
												  //amount of events and can run for a long time.
												  //These long running sp-s should set there timeout to 0 - infinity.
												  //However we set it above instead.



				iCommand.Parameters.Add( new SqlParameter( "@idFileSource", SqlDbType.NVarChar) );
				iCommand.Parameters.Add( new SqlParameter( "@BTime", SqlDbType.DateTime ) );
				iCommand.Parameters.Add( new SqlParameter( "@ETime", SqlDbType.DateTime ) );

				SqlParameter returnParam = new SqlParameter("@result", SqlDbType.Int);
				returnParam.Direction = ParameterDirection.ReturnValue;
				iCommand.Parameters.Add(returnParam);


				iCommand.Parameters[ "@idFileSource" ].Value = idFilesource;
				iCommand.Parameters[ "@BTime" ].Value = beginTime;
				iCommand.Parameters[ "@ETime" ].Value = endTime;               

				iCommand.ExecuteNonQuery();

				Trace.TraceInformation("The procedure of events deleting finished with error code: '{0}'. (idFilesource=[{1}])", returnParam.Value, idFilesource);
			}
		}




		#region Support progress bar

		private ProgressBarF progressBar;
		private object syncObject;
		bool cancel;

		/// <summary>
		/// Setting a bar resets the cancel flag and creates the lock object; Run calls
		/// CheckForCancel only when a bar is set.
		/// </summary>
		public ProgressBarF pBar
		{
			get { return progressBar; }
			set { cancel = false; syncObject = new object(); progressBar = value; }
		}
		/// <summary>
		/// Read and written under syncObject once a bar is set, so another thread can request
		/// cancellation while Run works.
		/// </summary>
		public bool bCancel
		{
			get
			{
				bool result = false;

				if( null != syncObject )
				{
					lock( syncObject ) { result = cancel; }
				}
				else
				{
					result = cancel;
				}

				return result;
			}

			set
			{
				if( null != syncObject ) lock( syncObject ) cancel = value;
				else
					cancel = value;
			}
		}

		int curLogCount = 0;


		/// <summary>
		/// Throws a plain Exception, so a flush in progress rolls back without a retry and Run
		/// returns the flushed count.
		/// </summary>
		void CheckForCancel()
		{
			if( bCancel )
			{
				Trace.TraceWarning( "Operation has been interrupted by the user" );
				throw new Exception();
			}
		}

		#endregion

		/// <summary>
		/// Virtual so subclasses can parse lines differently; the base delegates to
		/// NewEventLogRecord.Parse.
		/// </summary>
		protected virtual NewEventLogRecord ParseRecord( string record ) {
			return NewEventLogRecord.Parse( record );
		}

		protected virtual void FillAdvancedRows(DataRow eventRow, RepositoryLib.EventLogRecord record){ }

		/// <summary>
		/// Arguments for one pending spr_ComputerAsset_Upd call.
		/// </summary>
		private struct ComputerRecord
		{
			public string ComputerName;
			public string Domain;
			public int OsFlags;
			public int OsType;
			public int VersionMajor;
			public int VersionMinor;
		}

		SqlConnection connection;

		GzipFileSource compressedFileReader;
		StreamReader log_reader;

		/// <summary>
		/// Per-file progress state: steps shown so far, bytes per step, and the stream position of
		/// the last step.
		/// </summary>
		int lineProcessed;
		long deltaLines;
		long deltaCounter;

	}
}
