/*
 * Wraps another IDataClassificationDataReader and forwards every member to it, passing each call
 * through a DoReThrowHelper. The helper is built with a factory that makes a
 * DataClassificationDataReaderException from its argument. Only Open runs inside
 * ImpersonationWorker.DoWork, using the Connection taken from the user configuration at
 * construction. The public members and the explicit interface members differ only in how callers
 * reach them; none does work of its own beyond forwarding.
 */
using System;
using System.Collections.Generic;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
	public class DataClassificationDataReader : IDataClassificationDataReader
	{
		private Connection _connection;
		private IDataClassificationDataReader _dataClassificationSqlDataReader;
		private readonly DoReThrowHelper _helper;

		public DataClassificationDataReader(IDataClassificationDataReader dataClassificationSqlDataReader, DataDiscoveryConfiguration configuration)
		{
			// The connection is read once here, so if the configuration later points to another
			// Connection, this instance keeps the old one. A null UserConfiguration or
			// DataClassificationSettings throws NullReferenceException at this point.
			this.Connection = configuration.UserConfiguration.DataClassificationSettings.Connection;
			this.DataClassificationSqlDataReader = dataClassificationSqlDataReader;
			
			_helper = new DoReThrowHelper((x) => new DataClassificationDataReaderException(x));
		}

		private Connection Connection
		{
			get { return _connection; }
			set { _connection = value; }
		}

		private IDataClassificationDataReader DataClassificationSqlDataReader
		{
			get { return _dataClassificationSqlDataReader; }
			set { _dataClassificationSqlDataReader = value; }
		}

		private DoReThrowHelper Helper
		{
			get { return _helper; }
		}

		public void Dispose()
		{
			// Disposing the inner reader also goes through the helper, so its failures surface in
			// the same way as failures of the read calls.
			Helper.Invoke(() => DataClassificationSqlDataReader.Dispose());
		}

		public void Open()
		{
			// Impersonation covers only the inner Open, nested inside the helper call; the later
			// read, cancel and dispose calls are not wrapped by ImpersonationWorker here.
			Helper.Invoke(() => ImpersonationWorker.DoWork(this.Connection, () => DataClassificationSqlDataReader.Open()));
		}

		public void ReadClassifications(HashSet<DataClassificationObject> dcObjects)
		{
			Helper.Invoke(() => DataClassificationSqlDataReader.ReadClassifications(dcObjects));
		}

		public void Cancel()
		{
			Helper.Invoke(() => DataClassificationSqlDataReader.Cancel());
		}

		/// <summary>
		/// These two overloads let the explicit members below pass either an Action or a
		/// Func&lt;TResult&gt; to the helper; the generic one hands back whatever the helper
		/// returns.
		/// </summary>
		private void Invoke(Action action)
		{
			Helper.Invoke(action);
		}

		private TResult Invoke<TResult>(Func<TResult> action)
		{
			return Helper.Invoke(action);
		}
		
		#region IDataClassificationDataReader

		/// <summary>
		/// Members from here on are explicit interface implementations, reachable only through an
		/// IDataClassificationDataReader reference. Each passes its arguments unchanged to the
		/// inner reader inside the generic Invoke.
		/// </summary>
		IEnumerable<DataClassificationClass> IDataClassificationDataReader.ReadClasses()
		{
			return Invoke(() => DataClassificationSqlDataReader.ReadClasses());
		}

		IEnumerable<DataClassificationObject> IDataClassificationDataReader.ReadMissingClassificationsCache()
		{
			return Invoke(() => DataClassificationSqlDataReader.ReadMissingClassificationsCache());
		}

		IEnumerable<DataClassificationObject> IDataClassificationDataReader.ReadMissingClassificationsCache(HashSet<DataClassificationPathCache> dataClassificationCacheObjects)
		{
			return Invoke(() => DataClassificationSqlDataReader.ReadMissingClassificationsCache(dataClassificationCacheObjects));
		}

		HashSet<DataClassificationObject> IDataClassificationDataReader.ReadSources()
		{
			return Invoke(() => DataClassificationSqlDataReader.ReadSources());
		}

		/// <summary>
		/// The indexes, the date and the data objects are captured by the lambda and passed on as
		/// given; none of them is checked here.
		/// </summary>
		HashSet<DataClassificationObject> IDataClassificationDataReader.ReadNewDataObjects(int lastProcessedDataObjectIndex, int lastProcessedClassificationIndex, DateTime lastChangedDataObject, IEnumerable<DataClassificationObject> dataObjects)
		{
			return Invoke(() => DataClassificationSqlDataReader.ReadNewDataObjects(lastProcessedDataObjectIndex, lastProcessedClassificationIndex, lastChangedDataObject, dataObjects));
		}

		HashSet<DataClassificationObject> IDataClassificationDataReader.Read(int lastProcessedDataObjectIndex, int lastProcessedClassificationIndex, IEnumerable<DataClassificationObject> dataObjects)
		{
			return Invoke(() => DataClassificationSqlDataReader.Read(lastProcessedDataObjectIndex, lastProcessedClassificationIndex, dataObjects));
		}

		HashSet<DataClassificationObject> IDataClassificationDataReader.Read(IEnumerable<int> dcObjectIds)
		{
			return Invoke(() => DataClassificationSqlDataReader.Read(dcObjectIds));
		}

		HashSet<DataClassificationObject> IDataClassificationDataReader.ReadDeletedDataObjects(int lastProcessedDataObjectIndex, int lastProcessedClassificationIndex, IEnumerable<DataClassificationObject> dataObjects)
		{
			return Invoke(() => DataClassificationSqlDataReader.ReadDeletedDataObjects(lastProcessedDataObjectIndex, lastProcessedClassificationIndex, dataObjects));
		}

		bool IDataClassificationDataReader.HasNewClassifiedDataObjects(DateTime lastChangedDataObject, IEnumerable<DataClassificationObject> dataObjects)
		{
			return Invoke(() => DataClassificationSqlDataReader.HasNewClassifiedDataObjects(lastChangedDataObject, dataObjects));
		}

		int IDataClassificationDataReader.ReadMaxDataObjectIndex(IEnumerable<DataClassificationObject> dataObjects)
		{
			return Invoke(() => DataClassificationSqlDataReader.ReadMaxDataObjectIndex(dataObjects));
		}

		bool IDataClassificationDataReader.HasDeletedDataObjects(IEnumerable<DataClassificationObject> dataObjects)
		{
			return Invoke(() => DataClassificationSqlDataReader.HasDeletedDataObjects(dataObjects));
		}

		int IDataClassificationDataReader.ReadMinDataObjectIndex(IEnumerable<DataClassificationObject> dataObjects)
		{
			return Invoke(() => DataClassificationSqlDataReader.ReadMinDataObjectIndex(dataObjects));
		}

		IEnumerable<int> IDataClassificationDataReader.ReadClassifications(DataClassificationObject dataClassificationObject)
		{
			return Invoke(() => DataClassificationSqlDataReader.ReadClassifications(dataClassificationObject));
		}
		#endregion
	}
}
