/*
 * Fills in missing database names on SQL events from a cache of database id, name and start time.
 * Flush loads the cache once through LoadDatabases and sets the initialized flag only after
 * loading returns, so a thrown exception is logged and loading retried on the next Flush.
 * HandleEvent changes nothing until that flag is set.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Logger.Client;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Library.DatabaseManagment;

internal sealed partial class DatabaseNameResolver : ISqlEventHandler
{
	private sealed class DatabaseInfo
	{
		private readonly int id;

		private readonly string name;

		private readonly DateTime startTime;

		public DatabaseInfo(int x, string y, DateTime z)
		{
			id = x;
			name = y;
			startTime = z;
		}

		public int GetDatabaseId()
		{
			return id;
		}

		public string GetDatabaseName()
		{
			return name;
		}

		public DateTime GetStartTime()
		{
			return startTime;
		}
	}

	private readonly IServer server;

	private readonly ConnectionFactory connectionFactory;

	private bool initialized;

	private Dictionary<int, DatabaseInfo> databases = new Dictionary<int, DatabaseInfo>();

	public DatabaseNameResolver(IServer x, ConnectionFactory y)
	{
		server = x;
		connectionFactory = y;
	}

	public void Flush()
	{
		try
		{
			if (!initialized)
			{
				LoadDatabases();
				initialized = true;
			}
		}
		catch (Exception ex)
		{
			Logger.TraceInformation(string.Format(StringResolver.GetCachedString(1469255842), server.Id, ex));
		}
	}

	public void HandleEvent(SqlEvent x)
	{
		// Events that already carry a database name are left unchanged.
		if (!initialized || !string.IsNullOrEmpty(x.DatabaseName))
		{
			return;
		}
		int databaseID = x.DatabaseID;
		// An id missing from the cache is logged at debug level and the event stays unnamed.
		if (!databases.ContainsKey(databaseID))
		{
			Logger.Debug(string.Format(StringResolver.GetCachedString(1469255793), server.Id, databaseID));
			return;
		}
		DatabaseInfo databaseInfo = databases[databaseID];
		// An event that started before the cached start time is logged instead of named.
		if (x.StartTime < databaseInfo.GetStartTime())
		{
			Logger.Debug(string.Format(StringResolver.GetCachedString(1469255748), server.Id, x.StartTime, databaseInfo.GetStartTime(), databaseID));
		}
		else
		{
			x.DatabaseName = databaseInfo.GetDatabaseName();
		}
	}

	/// <summary>
	/// DBNull becomes default(T), for example 0 for int or null for string; any other value is cast
	/// directly and throws InvalidCastException on a type mismatch.
	/// </summary>
	private T ReadValue<T>(object x)
	{
		if (x == DBNull.Value)
		{
			return default(T);
		}
		return (T)x;
	}
}
