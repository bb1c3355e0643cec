/*
 * Wraps another IDataClassificationWriter and forwards each interface call to it. Most calls go
 * through Invoke, which rethrows any failure as DataClassificationDataWriterException, so callers
 * catch one exception type. That exception carries an ErrorType naming the operation: Open,
 * ReadDatabaseVersion, or Unspecified for the rest. Open is the one call that runs through
 * ImpersonationWorker, using the connection taken from the auditor settings at construction. The
 * wrapper keeps no state of its own apart from these two references.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DataClassification.Configuration;
using Ellavan.DataClassification.CoreConfiguration;

namespace Ellavan.DataClassification.Core
{

	public class DataClassificationDataWriter : IDataClassificationWriter
	{
		/// <summary>
		/// The connection comes from the auditor settings, and Open is its only user, passing it to
		/// ImpersonationWorker.
		/// </summary>
		private Connection Connection { get; set; }

		/// <summary>
		/// This is the inner writer that does the real work; every member of this class forwards to
		/// it.
		/// </summary>
		private IDataClassificationWriter DataClassificationWriter { get; set; }

		public DataClassificationDataWriter(IDataClassificationWriter dataClassificationWriter, DataDiscoveryConfiguration configuration)
		{
			// Null checks are not done here, so a null anywhere in the configuration chain throws
			// at construction, unwrapped.
			Connection = configuration.UserConfiguration.EllavanAuditorSettings.Connection;
			DataClassificationWriter = dataClassificationWriter;
		}

		#region IDataClassificationWriter

		public void Dispose()
		{
			Invoke(() => DataClassificationWriter.Dispose());
		}

		public void Open()
		{
			// The inner Open is passed as a method group to ImpersonationWorker.DoWork together
			// with the connection. Failures are tagged ErrorType.Open, so a caller can tell a
			// failed connection apart from later write errors.
			Invoke(() => ImpersonationWorker.DoWork(Connection, DataClassificationWriter.Open), DataClassificationDataWriterException.ErrorType.Open);
		}

		public void Insert(IEnumerable<DataClassificationClass> dcClasses)
		{
			Invoke(() => DataClassificationWriter.Insert(dcClasses));
		}

		public void InsertBatch(IEnumerable<DataClassificationObject> dataObjects)
		{
			Invoke(() => DataClassificationWriter.InsertBatch(dataObjects));
		}

		public void InsertClassificationsOfNestedObjects(IEnumerable<DataClassificationObject> dataObjects)
		{
			Invoke(() => DataClassificationWriter.InsertClassificationsOfNestedObjects(dataObjects));
		}

		public void InsertClassificationsOfNestedObjects(IEnumerable<DataClassificationObject> dataObjects, HashSet<DataClassificationPathCache> newDataObjects)
		{
			Invoke(() => DataClassificationWriter.InsertClassificationsOfNestedObjects(dataObjects, newDataObjects));
		}

		public void InsertFilters(IEnumerable<DataClassificationObject> dataSources)
		{
			Invoke(() => DataClassificationWriter.InsertFilters(dataSources));
		}

		public void InsertObjectsCountByClasses()
		{
			Invoke(() => DataClassificationWriter.InsertObjectsCountByClasses());
		}

		public void InsertProperties()
		{
			Invoke(() => DataClassificationWriter.InsertProperties());
		}

		public void BeginBulkCopy()
		{
			// This call is not routed through Invoke, so an exception from the inner BeginBulkCopy
			// reaches the caller as-is rather than as DataClassificationDataWriterException.
			DataClassificationWriter.BeginBulkCopy();
		}

		public void EndBulkCopy()
		{
			Invoke(() => DataClassificationWriter.EndBulkCopy());
		}

		public void DeleteHiddenRecords()
		{
			Invoke(() => DataClassificationWriter.DeleteHiddenRecords());
		}

		public void Cancel()
		{
			Invoke(() => DataClassificationWriter.Cancel());
		}

		public void Update(HashSet<DataClassificationPathCache> dataObjects)
		{
			Invoke(() => DataClassificationWriter.Update(dataObjects));
		}

		public void UpdateToDelete(HashSet<DataClassificationPathCache> dataObjects)
		{
			Invoke(() => DataClassificationWriter.UpdateToDelete(dataObjects));
		}

		public void UpdateNestedCategories(HashSet<DataClassificationPathCache> dataObjects)
		{
			Invoke(() => DataClassificationWriter.UpdateNestedCategories(dataObjects));
		}

		public void UpdateObjectsCountByClasses(UpdateObjectsCountAction action, int rowsPerBatch)
		{
			Invoke(() => DataClassificationWriter.UpdateObjectsCountByClasses(action, rowsPerBatch));
		}

		public void Update(IEnumerable<DataClassificationClass> dcClasses)
		{
			Invoke(() => DataClassificationWriter.Update(dcClasses));
		}

		public bool HasDeletedSources(IEnumerable<DataClassificationObject> dataSources)
		{
			// A value-returning call like this one uses the generic Invoke overload, which hands
			// back the inner writer's result.
			return Invoke(() => DataClassificationWriter.HasDeletedSources(dataSources));
		}

		public void Insert(IEnumerable<MonitoringPlan> monitoringPlans)
		{
			Invoke(() => DataClassificationWriter.Insert(monitoringPlans));
		}

		public void Update(IEnumerable<MonitoringPlan> monitoringPlans)
		{
			Invoke(() => DataClassificationWriter.Update(monitoringPlans));
		}

		public DataDiscoveryUploadMode HasNewMonitoringPlans(IEnumerable<MonitoringPlan> monitoringPlans)
		{
			return Invoke(() => DataClassificationWriter.HasNewMonitoringPlans(monitoringPlans));
		}

		public void UploadSitData(DataDiscoveryUploadMode dataDiscoveryUpload)
		{
			Invoke(() => DataClassificationWriter.UploadSitData(dataDiscoveryUpload));
		}

		public void ShrinkDatabase()
		{
			Invoke(() => DataClassificationWriter.ShrinkDatabase());
		}

		public int ReadDatabaseVersion()
		{
			// Failures are tagged ReadDatabaseVersion, which tells a caller the version query
			// failed and not a write.
			return Invoke(() => DataClassificationWriter.ReadDatabaseVersion(), DataClassificationDataWriterException.ErrorType.ReadDatabaseVersion);
		}

		#endregion IDataClassificationWriter

		/// <summary>
		/// The action runs once. Any exception, even one that is already a
		/// DataClassificationDataWriterException, is wrapped again with the given type. The
		/// original becomes InnerException, and its Message is copied.
		/// </summary>
		public void Invoke(Action action, DataClassificationDataWriterException.ErrorType type = DataClassificationDataWriterException.ErrorType.Unspecified)
		{
			try
			{
				action();
			}
			catch (Exception exc)
			{
				throw new DataClassificationDataWriterException(exc, type);
			}
		}

		public TResult Invoke<TResult>(Func<TResult> action, DataClassificationDataWriterException.ErrorType type = DataClassificationDataWriterException.ErrorType.Unspecified)
		{
			// The default value never reaches the caller, because the catch always throws; result
			// is returned only when the action finishes.
			TResult result = default(TResult);
			try
			{
				result = action();
			}
			catch (Exception exc)
			{
				throw new DataClassificationDataWriterException(exc, type);
			}
			return result;
		}
	}

}
