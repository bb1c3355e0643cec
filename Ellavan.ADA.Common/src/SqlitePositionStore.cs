/*
 * Keeps a map from object ID to a type index and a long position in a temporary SQLite file,
 * buffering writes in memory and writing them in one transaction. Callers run Initialize before
 * writing with PutObjPos, then PrepareRead before reading with GetObjPos or walking the IDs of one
 * type. Dispose closes the connection and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.Common.Services.IO;

internal sealed class SqlitePositionStore : IDisposable, ISerializeEntityStorage
{
	internal struct PositionEntry
	{
		public int Index;

		public long Position;

		public PositionEntry(int index, long position)
		{
			Index = index;
			Position = position;
		}
	}

	private DbConnection connection;

	private DbCommand positionQuery;

	/// <summary>
	/// Counts every PutObjPos call, so a repeated object ID is counted again though the buffer
	/// keeps one entry for it.
	/// </summary>
	private int count;

	/// <summary>
	/// Buffered writes keyed by object ID; a later write for the same ID replaces the earlier one
	/// before it reaches the database.
	/// </summary>
	private readonly Dictionary<int, PositionEntry> pendingEntries = new Dictionary<int, PositionEntry>();

	private string databasePath = string.Empty;

	public int Count => count;

	public void Initialize()
	{
		// GetTempFileName creates an empty file to reserve a unique name; that file is removed so
		// SQLite can create its own database file at the same path.
		databasePath = Path.GetTempFileName();
		if (File.Exists(databasePath))
		{
			File.Delete(databasePath);
		}
		SQLiteConnection.CreateFile(databasePath);
		connection = SQLiteFactory.Instance.CreateConnection();
		if (connection == null)
		{
			throw new InvalidOperationException(ResourceStrings.GetString(-1403111794));
		}
		connection.ConnectionString = SQLiteHelper.BuildConnectionString(databasePath);
		connection.Open();
		SQLiteHelper.ExecuteNonQuery(connection, ResourceStrings.GetString(-1403111762));
	}

	public void PutObjPos(int objectId, int typeIndex, long position)
	{
		count++;
		pendingEntries[objectId] = new PositionEntry(typeIndex, position);
		FlushPending(false);
	}

	private void FlushPending(bool force)
	{
		// Writes only when more than 1,000,000 entries are waiting or when forced; for example,
		// the 1,000,001st distinct ID triggers a write of all of them at once.
		if (pendingEntries.Count <= 1000000 && !force)
		{
			return;
		}
		using (DbTransaction dbTransaction = connection.BeginTransaction())
		{
			using DbCommand dbCommand = connection.CreateCommand();
			dbCommand.CommandText = ResourceStrings.GetString(-1403111831);
			dbCommand.Parameters.Add(SQLiteHelper.CreateParameter(ResourceStrings.GetString(-1403111902), 0));
			dbCommand.Parameters.Add(SQLiteHelper.CreateParameter(ResourceStrings.GetString(-1403111877), 0));
			dbCommand.Parameters.Add(SQLiteHelper.CreateParameter(ResourceStrings.GetString(-1403111888), 0L));
			// One command with three parameters is reused for every row, with only the values
			// changing, all inside a single transaction.
			foreach (int key in pendingEntries.Keys)
			{
				PositionEntry entry = pendingEntries[key];
				dbCommand.Parameters[0].Value = key;
				dbCommand.Parameters[1].Value = entry.Index;
				dbCommand.Parameters[2].Value = entry.Position;
				dbCommand.Prepare();
				dbCommand.ExecuteNonQuery();
			}
			dbTransaction.Commit();
		}
		// Cleared only after the commit, so a write that throws leaves the buffer intact.
		pendingEntries.Clear();
	}

	public long GetObjPos(int objectId)
	{
		// positionQuery exists only after PrepareRead, which must run first.
		positionQuery.Parameters[0].Value = objectId;
		return (long)positionQuery.ExecuteScalar();
	}

	public void PrepareRead()
	{
		// Forcing the flush puts every buffered entry into the database before any query reads it.
		FlushPending(true);
		if (positionQuery != null)
		{
			positionQuery.Dispose();
			positionQuery = null;
		}
		positionQuery = connection.CreateCommand();
		positionQuery.CommandText = ResourceStrings.GetString(-1403111484);
		positionQuery.Parameters.Add(SQLiteHelper.CreateParameter(ResourceStrings.GetString(-1403111902), 0));
	}

	public int GetFirstObjectIDOfType(int typeIndex)
	{
		object firstObjectId = null;
		using (DbCommand dbCommand = connection.CreateCommand())
		{
			dbCommand.CommandText = ResourceStrings.GetString(-1403111440);
			dbCommand.Parameters.Add(SQLiteHelper.CreateParameter(ResourceStrings.GetString(-1403111877), typeIndex));
			firstObjectId = dbCommand.ExecuteScalar();
		}
		if (firstObjectId == null)
		{
			// -1 signals that no object of this type was found.
			return -1;
		}
		return Convert.ToInt32(firstObjectId);
	}

	public int GetNextObjectIDOfType(int objectId, int typeIndex)
	{
		object nextObjectId = null;
		using (DbCommand dbCommand = connection.CreateCommand())
		{
			dbCommand.CommandText = ResourceStrings.GetString(-1403111492);
			dbCommand.Parameters.Add(SQLiteHelper.CreateParameter(ResourceStrings.GetString(-1403111902), objectId));
			dbCommand.Parameters.Add(SQLiteHelper.CreateParameter(ResourceStrings.GetString(-1403111877), typeIndex));
			nextObjectId = dbCommand.ExecuteScalar();
		}
		if (nextObjectId == null)
		{
			return -1;
		}
		return Convert.ToInt32(nextObjectId);
	}

	public void Dispose()
	{
		if (positionQuery != null)
		{
			positionQuery.Dispose();
			positionQuery = null;
		}
		if (connection != null)
		{
			connection.Close();
			connection = null;
		}
		if (File.Exists(databasePath))
		{
			FileHelper.DeleteFileSafe(databasePath);
		}
	}
}
