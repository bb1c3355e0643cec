/*
 * Keeps the latest property values of directory objects in a SQLite file and writes changes
 * through one lazily opened transaction. At open it loads all object ids and the map from property
 * name to id into memory. Update and Delete begin a transaction on first use. Commit makes that
 * transaction durable and merges the objects and property ids added during it into the known sets.
 * A failure in Update or Delete rolls back and discards the pending additions, so the in-memory
 * sets track committed rows plus the open transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureAd.Snapshot.DBStorage;
using Ellavan.O365.AzureAd.Utils.SQLite;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class RealTimeDBStorage: IRealTimeDBStorage, IDisposable
	{
		private DbConnection _dbConnection;
		private DbTransaction _transaction;
		/// <summary>
		/// Ids stored in the file; _addedObjects holds ids first written in the open transaction
		/// until Commit moves them here.
		/// </summary>
		private readonly HashSet<Guid> _knownObjects;
		private Dictionary<string, int> _knownProps;

		private readonly HashSet<Guid> _addedObjects;
		private readonly Dictionary<string, int> _addedProps;

		public RealTimeDBStorage(string realTimeStorageFileName)
		{
			// Checked before InitDb opens the connection, so a missing file gets its directory,
			// tables and indexes created.
			var createTablesIfNeeded = !File.Exists(realTimeStorageFileName);
			_knownObjects = new HashSet<Guid>();
			_addedObjects = new HashSet<Guid>();
			_addedProps = new Dictionary<string, int>();
			InitDb(realTimeStorageFileName, createTablesIfNeeded);
		}

		private void InitDb(string realTimeStorageFileName, bool createTablesIfNeeded)
		{
			try
			{
				if(createTablesIfNeeded)
				{
					var dir = Path.GetDirectoryName(realTimeStorageFileName);
					FileHelper.CreateDirectoryIfNotExists(dir);
				}

				_dbConnection = SQLiteFactory.Instance.CreateConnection();
				_dbConnection.ConnectionString = DbCommonHelper.MakeConnectionString(realTimeStorageFileName);
				_dbConnection.Open();
				if (createTablesIfNeeded)
				{
					DbStorageOperationHelper.CreateTables(_dbConnection);
					DbStorageOperationHelper.CreateIndexes(_dbConnection);
				}
				foreach (var id in DbStorageOperationHelper.SelectObjects(_dbConnection))
				{
					_knownObjects.Add(id);
				}
				// Names already in the file; new names wait in _addedProps until commit.
				_knownProps = DbStorageOperationHelper.SelectProperties(_dbConnection);
			}
			catch (Exception e)
			{
				Trace.TraceError("RealTimeDBStorage.InitDb(): Error initializing storage.", realTimeStorageFileName, e);
				_dbConnection?.Close();
				throw;
			}
		}

		public IObjectPropertiesContext GetObjectProperties(Guid objGuid)
		{
			var props = new ObjectPropertiesContext(objGuid);

			try
			{
				foreach (var prop in DbStorageOperationHelper.SelectObjectProperties(_dbConnection, objGuid))
				{
					props.UpdatePropertyValue(prop.Key, prop.Value);
				}
			}
			catch (Exception e)
			{
				Trace.TraceError("RealTimeDBStorage.GetObjectProperties(): Error get properties for user {0}", objGuid, e);
				throw;
			}

			return props;
		}

		/// <summary>
		/// Also true for objects written in a transaction that is not yet committed.
		/// </summary>
		public bool Contains(Guid objectId) => _knownObjects.Contains(objectId)|| _addedObjects.Contains(objectId);

		public void Dispose()
		{
			_dbConnection?.Close();
		}

		/// <summary>
		/// Only the first criterion is examined, and unmatched criteria yield nothing. Results are
		/// produced lazily, so the database is queried while the caller enumerates. The teams
		/// branch yields contexts holding only ids; the userguid branch loads the properties of
		/// each object in _knownObjects.
		/// </summary>
		public IEnumerable<IObjectPropertiesContext> GetObjectProperties(SearchRequest request)
		{
			if (request.Criteria.Any())
			{
				var criteria = request.Criteria.First();
				if (criteria.SearchedAttribute == SearchedAttribute.ObjectType
					&& criteria.Value.GetString().EqualsOrdinalIgnoreCase("teams"))
				{
					foreach (var id in DbStorageOperationHelper.SelectTeamsObjects(_dbConnection))
					{
						yield return new ObjectPropertiesContext(id);
					}
				}
				else if (criteria.SearchedAttribute == SearchedAttribute.csvObjectID
					&& criteria.Value.GetString().EqualsOrdinalIgnoreCase("userguid"))
				{
					foreach (var id in _knownObjects)
					{
						var props = new ObjectPropertiesContext(id);
						foreach (var prop in DbStorageOperationHelper.SelectObjectProperties(_dbConnection, id))
						{
							props.UpdatePropertyValue(prop.Key, prop.Value);
						}

						yield return props;
					}
				}
			}
		}

		public void DoRetention(DateTime endDateTime)
		{
			try
			{
				Trace.TraceInformation($"Started deletion of inactual records before {DateTimeFunctions.DateTimeToIso8601String(endDateTime)}.");
				// Failures are logged and swallowed, so retention never throws to the caller.
				DbStorageOperationHelper.DeleteObjectsBefore(_dbConnection, endDateTime);
				Trace.TraceInformation("Finished deletion of inactual records.");
			}
			catch (Exception e)
			{
				Trace.TraceError("AzureADObjectStorage.DoStateInTimeRetention(): failed to retention old state in time.", e);
			}
		}

		public IObjectPropertiesContext Create(Guid objectId)
		{
			throw new NotSupportedException();
		}

		public void Update(IObjectPropertiesContext obj)
		{
			if (_transaction == null)
			{
				_transaction = _dbConnection.BeginTransaction();
			}

			if (obj is not UpdatedObjectPropertiesContext updatedObj)
			{
				throw new ArgumentException("Invalid object type.");
			}
			try
			{
				foreach (var propName in updatedObj.UpdatedProperties)
				{
					int propId;
					// The id is looked up in the committed map, then in this transaction's
					// additions, and is inserted only if both miss. For example, a new name
					// "jobTitle" is inserted once and its id cached, so a second object updated in
					// the same transaction reuses it.
					if (!_knownProps.ContainsKey(propName))
					{
						if (!_addedProps.ContainsKey(propName))
						{
							propId = DbStorageOperationHelper.InsertProperty(_dbConnection, _transaction, propName);
							_addedProps.Add(propName, propId);
						}
						else
							propId = _addedProps[propName];
					}
					else
						propId = _knownProps[propName];

					// Only properties with a retrievable value are written; the object counts as
					// added once any of its properties is stored.
					if (updatedObj.TryGetPropertyValue(propName, out var val))
					{
						DbStorageOperationHelper.UpdateObjectPropertyValue(_dbConnection, _transaction, propId, updatedObj.ObjectId, val);

						if (!_knownObjects.Contains(updatedObj.ObjectId))
							_addedObjects.Add(updatedObj.ObjectId);
					}
				}
			}
			catch (Exception e)
			{
				Trace.TraceError("RealTimeDBStorage.Update(): Error add or update ObjectProperties for user {0}", updatedObj.ObjectId, e);
				RollBackTransaction();
				throw;
			}
		}

		public void Delete(Guid objectId)
		{
			if (_transaction == null)
			{
				_transaction = _dbConnection.BeginTransaction();
			}
			try
			{
				DbStorageOperationHelper.DeleteObject(_dbConnection, _transaction, objectId);
				// Removed from both sets at once, though the delete becomes durable only at
				// Commit.
				_knownObjects.Remove(objectId);
				_addedObjects.Remove(objectId);
			}
			catch (Exception e)
			{
				Trace.TraceError("RealTimeDBStorage.Delete(): Error delete ObjectProperties for user {0}.", objectId, e);
				RollBackTransaction();
				throw;
			}
		}

		public void Commit()
		{
			// Nothing to commit when no Update or Delete ran since the last commit or rollback.
			if (_transaction == null)
				return;
			try
			{
				_transaction.Commit();
				foreach (var addedUser in _addedObjects)
				{
					_knownObjects.Add(addedUser);
				}
				_addedObjects.Clear();
				// Merged only after the database commit succeeds, so a failed commit leaves the
				// known sets unchanged.
				foreach (var prop in _addedProps)
				{
					_knownProps.Add(prop.Key, prop.Value);
				}
				_addedProps.Clear();
			}
			catch (Exception e)
			{
				Trace.TraceError("RealTimeDBStorage.Commit(): Transaction_commit_failed. DB = {0}", _dbConnection.Database, e);
				throw;
			}
			finally
			{
				// Runs whether the commit succeeds or throws, so the next Update or Delete starts
				// a new transaction.
				_transaction.Dispose();
				_transaction = null;
			}
		}

		private void RollBackTransaction()

		{
			try
			{
				if (_transaction != null)
				{
					_transaction?.Rollback();
					_transaction?.Dispose();
				}

				// Pending additions are dropped because their rows and property ids were undone
				// with the transaction.
				_addedObjects.Clear();
				_addedProps.Clear();
			}
			catch (Exception ex)
			{
				Trace.TraceError("RealTimeDBStorage.RollBackTransaction(): Error while rollbacking changes" , ex);
			}
			_transaction = null;
		}
	}
}
