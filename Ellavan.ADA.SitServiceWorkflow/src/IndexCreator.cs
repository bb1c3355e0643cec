/*
 * Builds one SQL index statement per index description for a single table and runs them on an
 * SQLite connection inside one transaction. The transaction commits only after every statement has
 * executed, and an empty index list still commits.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Ellavan.ADA.SitServiceWorkflow;

sealed class IndexCreator
{
	private readonly SQLiteConnection _connection;
	private readonly string _tableName;
	private readonly List<ObjectIndex> _objectIndex = new List<ObjectIndex>();

	public IndexCreator(SQLiteConnection connection, string tableName, IEnumerable<ObjectIndex> objectIndex)
	{
		_connection = connection;
		_tableName = tableName;
		// The descriptions are copied into a private list, so later changes to the passed sequence
		// do not change what CreateIndexes runs.
		_objectIndex.AddRange(objectIndex);
	}

	public void CreateIndexes()
	{
		using (var transaction = new DatabaseTransaction(_connection, System.Data.IsolationLevel.Unspecified, 1))
		{
			transaction.BeginInnerTransaction();
			using (var command = _connection.CreateCommand())
			{
				foreach (var objectIndex in _objectIndex)
				{
					// The same command object is reused and its text is replaced for each index,
					// so the statements run in list order.
					command.CommandText = CommandCreateIndex(objectIndex);
					command.ExecuteNonQuery();
				}
			}
			transaction.Commit();
		}
	}

	private string CommandCreateIndex(ObjectIndex item)
	{
		return SqlCommandConstructor.CreateCommandCreateIndex(_tableName, item.Properties, item.Unique);
	}
}
