// Written from the callers in 011 Ellavan.ADA.Common (LogonSessionManager, EventFileRegistrar,
// LogonDatabaseRetentionPolicy): the LogonSessionManagement assembly is not in the first commit.
// Only the members 011 calls. Sessions and registered files are kept in one SQLite file.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using LogonSessionManagement.Interfaces;
using LogonSessionManagement.Interfaces.LogonSession;
using LogonSessionManagement.Retention;

namespace LogonSessionManagement
{
	/// <summary>
	/// Logon session store. The location is a database file, or a folder that gets LogonSessions.db.
	/// </summary>
	public class LogonSessionStorage : IDisposable
	{
		private const string DatabaseFileName = "LogonSessions.db";
		private SQLiteConnection connection;

		public LogonSessionStorage(string location)
		{
			string path = Directory.Exists(location) ? Path.Combine(location, DatabaseFileName) : location;
			connection = new SQLiteConnection("Data Source=" + path);
			connection.Open();
			Execute("CREATE TABLE IF NOT EXISTS Sessions (Computer TEXT, UserName TEXT, UserDomain TEXT, LogonID INTEGER, " +
				"SessionType INTEGER, StartDate TEXT, EndDate TEXT, FromAddress TEXT, MAC TEXT)");
			Execute("CREATE TABLE IF NOT EXISTS Files (Context TEXT, FileName TEXT, Registered TEXT)");
		}

		/// <summary>Opens a processing session for one context (a computer name).</summary>
		public ILogonProcessingSession OpenProcessingContext(string context)
		{
			return new LogonProcessingSession(connection, context);
		}

		/// <summary>Sessions active at the query's time that match its filters.</summary>
		public IEnumerable<UserFromAddress> GetSessions(SessionQuery query)
		{
			var result = new List<UserFromAddress>();
			using (var cmd = connection.CreateCommand())
			{
				cmd.CommandText = "SELECT StartDate, EndDate, FromAddress, MAC FROM Sessions WHERE StartDate <= @when " +
					"AND (EndDate IS NULL OR EndDate >= @when) AND (@computer IS NULL OR Computer = @computer COLLATE NOCASE) " +
					"AND (@user IS NULL OR UserName = @user COLLATE NOCASE) AND (@domain IS NULL OR UserDomain = @domain COLLATE NOCASE) " +
					"AND (@logonId IS NULL OR LogonID = @logonId) AND (SessionType & @kinds) <> 0 " +
					"AND (@closed = 0 OR EndDate IS NOT NULL) AND (@notClosed = 0 OR EndDate IS NULL)";
				cmd.Parameters.AddWithValue("@when", ToText(query.When));
				cmd.Parameters.AddWithValue("@computer", (object)query.Computer ?? DBNull.Value);
				cmd.Parameters.AddWithValue("@user", (object)query.UserName ?? DBNull.Value);
				cmd.Parameters.AddWithValue("@domain", (object)query.UserDomain ?? DBNull.Value);
				cmd.Parameters.AddWithValue("@logonId", query.LogonID.HasValue ? (object)query.LogonID.Value : DBNull.Value);
				int kinds = (int)(query.SessionType & (SessionType.Interactive | SessionType.Remote));
				cmd.Parameters.AddWithValue("@kinds", kinds == 0 ? (int)(SessionType.Interactive | SessionType.Remote) : kinds);
				cmd.Parameters.AddWithValue("@closed", (query.SessionType & SessionType.Closed) != 0 && (query.SessionType & SessionType.NotClosed) == 0 ? 1 : 0);
				cmd.Parameters.AddWithValue("@notClosed", (query.SessionType & SessionType.NotClosed) != 0 && (query.SessionType & SessionType.Closed) == 0 ? 1 : 0);
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(new UserFromAddress
						{
							SessionStartDate = FromText(reader.GetValue(0)),
							SessionEndDate = FromText(reader.GetValue(1)),
							From = new FromAddressInfo
							{
								FromAddress = reader.IsDBNull(2) ? null : reader.GetString(2),
								MAC = reader.IsDBNull(3) ? null : reader.GetString(3)
							}
						});
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Deletes the sessions each condition selects: closed ones that ended before its date, not-closed ones
		/// that started before it.
		/// </summary>
		public void DoRetention(IEnumerable<RetentionCondition> conditions, RetentionMethod method)
		{
			foreach (RetentionCondition condition in conditions)
			{
				using (var cmd = connection.CreateCommand())
				{
					cmd.CommandText = condition.SessionType == SessionType.Closed
						? "DELETE FROM Sessions WHERE EndDate IS NOT NULL AND EndDate < @date"
						: "DELETE FROM Sessions WHERE EndDate IS NULL AND StartDate < @date";
					cmd.Parameters.AddWithValue("@date", ToText(condition.Date));
					cmd.ExecuteNonQuery();
				}
			}
		}

		public void Dispose()
		{
			if (connection != null)
			{
				connection.Dispose();
				connection = null;
			}
		}

		internal static string ToText(DateTime value)
		{
			return value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
		}

		private static DateTime? FromText(object value)
		{
			if (value == null || value is DBNull)
				return null;
			return DateTime.Parse((string)value, System.Globalization.CultureInfo.InvariantCulture);
		}

		private void Execute(string sql)
		{
			using (var cmd = connection.CreateCommand())
			{
				cmd.CommandText = sql;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Registers files for one context; nothing is stored until Commit. The logon events inside the files are
		/// not read here: their record format belongs to the product's event engine, which is not in the tree.
		/// </summary>
		private sealed class LogonProcessingSession : ILogonProcessingSession
		{
			private readonly SQLiteConnection connection;
			private readonly string context;
			private readonly List<string> pending = new List<string>();

			public LogonProcessingSession(SQLiteConnection connection, string context)
			{
				this.connection = connection;
				this.context = context;
			}

			public void RegisterFile(string fileName)
			{
				if (!File.Exists(fileName))
					throw new FileNotFoundException("Logon event file not found.", fileName);
				pending.Add(fileName);
			}

			public void Commit()
			{
				using (var transaction = connection.BeginTransaction())
				{
					foreach (string fileName in pending)
					{
						using (var cmd = connection.CreateCommand())
						{
							cmd.CommandText = "INSERT INTO Files (Context, FileName, Registered) VALUES (@context, @file, @time)";
							cmd.Parameters.AddWithValue("@context", context);
							cmd.Parameters.AddWithValue("@file", fileName);
							cmd.Parameters.AddWithValue("@time", ToText(DateTime.UtcNow));
							cmd.ExecuteNonQuery();
						}
					}
					transaction.Commit();
				}
				pending.Clear();
			}

			/// <summary>Files registered and not committed are dropped.</summary>
			public void Dispose()
			{
				pending.Clear();
			}
		}
	}
}
