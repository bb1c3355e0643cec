/*
 * Reads SharePoint data-classification sources from an API, keeps only those whose page URL
 * matches a site collection in the SQL state-in-time store, and writes them and their documents
 * into a data-classification database. Each public operation resets the shared cancellation
 * source, then calls Open on the writer inside a using block, so the writer is disposed when the
 * call returns. An upload first writes monitoring plans, then reads each source's documents page
 * by page, updating caches and counters and writing objects and their parent folders. It then
 * writes classes, counts, properties, filters and scan info. It ends the bulk copy and saves API
 * status only if no cancellation was requested.
 */
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Common;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.DDC.SharePointCoreCommon
{
	/// <summary>
	/// Besides the writer, the upload path disposes the counts reader, scan writer, categories
	/// cache and parent reader through its using blocks.
	/// </summary>
	public class SharePointApiStateInTimeDataMatcher : IStateInTimeDataMatcher, IDisposable
	{
		/// <summary>
		/// Stores the injected services and builds the scan-info accessor, categories cache,
		/// supported-sources reader and monitoring-plan updater itself, so these are shared by
		/// every call on the instance; the reader and updater use the same comparer factory.
		/// </summary>
		public SharePointApiStateInTimeDataMatcher(
			DataDiscoveryConfiguration configuration,
			IDataClassificationWriter dataClassificationWriter,
			SharePointApiDataFolderClassificationsReader objectsCountByClasses,
			IDiscoveryScanWriter discoveryScanWriter,
			IDataDiscoveryTableNamesAccessor tableNamesAccessor,
			IDataClassificationPageBatchReader pageBatchReader,
			IMonitoringPlanItemEqualityComparerFactory mpItemEqualityComparerFactory,
			IDataDiscoveryDataSourceSupportedProperties dataSourceSupportedProperties,
			ILogWriter logWriter,
			IDataClassificationApiDataReader apiDataReader,
			IDataClassificationApiStatusReader apiStatusReader,
			IDataClassificationApiStatusWriter apiStatusWriter,
			IDataClassificationObjectParentReader dataClassificationObjectParentReader,
			ISharePointStateInTimeSqlDataReader sitSqlDataReader)
		{
			Configuration = configuration;
			DataClassificationWriter = dataClassificationWriter;
			ObjectsCountByClasses = objectsCountByClasses;
			DiscoveryScanWriter = discoveryScanWriter;
			TableNamesAccessor = tableNamesAccessor;
			PageBatchReader = pageBatchReader;
			DataSourceSupportedProperties = dataSourceSupportedProperties;
			DiscoveryScanInfoAccessor = new DiscoveryScanInfoAccessor();
			CategoriesCache = new DataClassificationCategoriesCache();
			SupportedSourcesReader = new DataDiscoverySupportedSourcesReader(mpItemEqualityComparerFactory, logWriter);
			MonitoringPlanDataUpdater = new DataClassificationMonitoringPlanDataUpdater(Configuration, mpItemEqualityComparerFactory);
			LogWriter = logWriter;
			ApiDataReader = apiDataReader;
			ApiStatusReader = apiStatusReader;
			ApiStatusWriter = apiStatusWriter;
			DataClassificationObjectParentReader = dataClassificationObjectParentReader;
			SitSqlDataReader = sitSqlDataReader;
		}

		protected DataDiscoveryConfiguration Configuration { get; set; }

		protected IDataClassificationWriter DataClassificationWriter { get; set; }

		protected SharePointApiDataFolderClassificationsReader ObjectsCountByClasses { get; set; }

		protected IDiscoveryScanWriter DiscoveryScanWriter { get; set; }

		protected IDataDiscoveryTableNamesAccessor TableNamesAccessor { get; set; }

		protected IDataClassificationPageBatchReader PageBatchReader { get; set; }

		protected IDataDiscoveryDataSourceSupportedProperties DataSourceSupportedProperties { get; }

		protected ILogWriter LogWriter { get; }

		protected IDataObjectsRequirementsDescriptor DataObjectsRequirementsDescriptor { get; }

		private DiscoveryScanInfoAccessor DiscoveryScanInfoAccessor { get; set; }

		/// <summary>
		/// Returns the same accessor that an upload fills by copying from the scan writer, so it
		/// reflects the last upload's scan info.
		/// </summary>
		public IDiscoveryScanInfoAccessor Status => DiscoveryScanInfoAccessor;

		private IDataClassificationCategoriesCache CategoriesCache { get; set; }

		private DataDiscoverySupportedSourcesReader SupportedSourcesReader { get; set; }

		private DataClassificationMonitoringPlanDataUpdater MonitoringPlanDataUpdater { get; set; }

		/// <summary>
		/// Reset at the start of each public operation, set by Cancel, and checked after each
		/// written object batch and before the upload is finalised.
		/// </summary>
		private readonly ICancellationSource CancellationSource = new CancellationSource();

		private IDataClassificationApiDataReader ApiDataReader { get; set; }

		private IDataClassificationApiStatusReader ApiStatusReader { get; set; }

		private IDataClassificationApiStatusWriter ApiStatusWriter { get; set; }

		public IDataClassificationObjectParentReader DataClassificationObjectParentReader { get; }

		protected ISharePointStateInTimeSqlDataReader SitSqlDataReader { get; }

		/// <summary>
		/// Also called internally before a failing upload or batch write rethrows, so the writer
		/// sees the cancellation before the exception leaves.
		/// </summary>
		public void Cancel()
		{
			DataClassificationWriter.Cancel();
			CancellationSource.Cancel();
		}

		public void Dispose()
		{
			DataClassificationWriter.Dispose();
		}

		/// <summary>
		/// Opens the writer and then returns false without consulting any data.
		/// </summary>
		public bool HasDeletedDataObjects()
		{
			ResetCancellationSource();
			using (DataClassificationWriter)
			{
				DataClassificationWriter.Open();
				return false;
			}
		}

		public bool HasDeletedSources()
		{
			ResetCancellationSource();
			using (DataClassificationWriter)
			{
				DataClassificationWriter.Open();
				// Passes every API source, not the SQL-filtered set, to the writer's comparison.
				return DataClassificationWriter.HasDeletedSources(ApiDataReader.ReadSources());
			}
		}

		public bool HasNewClassifiedDataObjects(LastScanStatus lastStatus)
		{
			ResetCancellationSource();
			using (DataClassificationWriter)
			{
				DataClassificationWriter.Open();
				// The stored API status lets the reader judge what is new relative to the last
				// write of that status.
				DataClassificationApiStatus status = ApiStatusReader.Read(ProductDataPathAccessor.ProductProgramDataPath);
				return ApiDataReader.HasNewClassifiedDataObjects(status, DataObjectsSupportedByMonitoringPlans());
			}
		}

		public DataDiscoveryUploadMode HasNewMonitoringPlans()
		{
			ResetCancellationSource();
			using (DataClassificationWriter)
			{
				DataClassificationWriter.Open();
				// Monitoring plans are derived from the site-collection-filtered objects, the same
				// way an upload derives them.
				return DataClassificationWriter.HasNewMonitoringPlans(MonitoringPlansFromDataObjects(DataObjectsSupportedByMonitoringPlans()));
			}
		}

		public void IncrementalUpload(LastScanStatus lastScanStatus)
		{
		}

		public int ReadDatabaseVersion()
		{
			ResetCancellationSource();
			using (DataClassificationWriter)
			{
				DataClassificationWriter.Open();
				return DataClassificationWriter.ReadDatabaseVersion();
			}
		}

		public void UpdateMonitoringPlans()
		{
			ResetCancellationSource();
			using (DataClassificationWriter)
			{
				DataClassificationWriter.Open();
				HashSet<SharePointDataClassificationObject> supported = DataObjectsSupportedByMonitoringPlans();
				if (supported == null)
					return;
				UpdateMonitoringPlans(supported);
			}
		}

		public void Upload()
		{
			ResetCancellationSource();
			UploadDataClassificationObjects();
		}

		public void UploadSitData()
		{
			ResetCancellationSource();
			using (DataClassificationWriter)
			{
				DataClassificationWriter.Open();
				// Always requests a forced complete update of the state-in-time data.
				DataClassificationWriter.UploadSitData(DataDiscoveryUploadMode.ForceCompleteUpdate);
			}
		}

		private void ResetCancellationSource()
		{
			CancellationSource.Reset();
		}

		private void UploadDataClassificationObjects()
		{
			LogWriter.TraceInformation("Uploading Api ddc_object parent structures");
			// Runs before the writer is opened, switching table names to the
			// forced-complete-update mode.
			TableNamesAccessor.Update(DataDiscoveryUploadMode.ForceCompleteUpdate);
			using (DataClassificationWriter)
			using (ObjectsCountByClasses)
			using (DiscoveryScanWriter)
			using (CategoriesCache)
			using (DataClassificationObjectParentReader)
			{
				DataClassificationWriter.Open();

				HashSet<SharePointDataClassificationObject> objects = DataObjectsSupportedByMonitoringPlans();
				// An empty filtered set is logged as a connection failure and nothing is written;
				// the bulk copy is not begun.
				if (!HasDataObjectsToUpload(objects))
					return;
				try
				{
					// Order matters: classes are read before objects so their IDs can go to the
					// document reader, but inserted after, because only classes whose IDs are in
					// the categories cache filled by object inserts are kept. Counts by class are
					// written after objects for the same reason.
					DataClassificationWriter.BeginBulkCopy();
					InsertDataObjectRelatedToMonitoringPlansBatch(objects);

					IEnumerable<DataClassificationClass> classes = ReadClasses();
					InsertDataObjectBatch(objects, classes.Select(x => x.ClassId).ToHashSet());
					InsertClasses(classes);
					InsertObjectsCountByClasses();
					InsertProperties();
					InsertFilters(objects);
					DiscoveryScanInfoAccessor.Copy(DiscoveryScanWriter);

					// After a cancellation the bulk copy is not ended, API status is not saved and
					// the database is not shrunk.
					if (!CancellationSource.IsCancellationRequested)
					{
						DataClassificationWriter.EndBulkCopy();
						WriteApiStatus();
						DataClassificationWriter.ShrinkDatabase();
					}
				}
				catch (Exception)
				{
					// Cancels the writer and source before rethrowing, so the partly written bulk
					// copy is not completed.
					Cancel();
					throw;
				}
			}
		}
		
		private HashSet<SharePointDataClassificationObject> DataObjectsSupportedByMonitoringPlans()
		{
			// Case-insensitive, so a source with PageUrl "/Sites/HR" matches a stored path
			// "/sites/hr".
			var dbSiteCollections = SitSqlDataReader.ReadSiteCollections()
				.Select(x => x.ObjectPath)
				.ToHashSet(StringComparer.OrdinalIgnoreCase);
			HashSet<DataClassificationObject> apiObjects = ApiDataReader.ReadSources();
			// Mutates the set returned by ReadSources, dropping sources not present in the SQL
			// store.
			apiObjects.RemoveWhere(x => !dbSiteCollections.Contains(x.PageUrl));

			return new HashSet<SharePointDataClassificationObject>(apiObjects.Select(x => x as SharePointDataClassificationObject));
		}

		private bool HasDataObjectsToUpload(IEnumerable<DataClassificationObject> objects)
		{
			if (objects.Any())
			{
				return true;
			}

			LogWriter.TraceInformation("Cannot connect to SharePoint server");
			return false;
		}

		private void InsertDataObjectRelatedToMonitoringPlansBatch(IEnumerable<DataClassificationObject> batch)
		{
			DataClassificationWriter.Insert(MonitoringPlansFromDataObjects(batch));
		}

		/// <summary>
		/// Selects, from the user-configured monitoring plans, those the supported-sources reader
		/// matches against the given objects.
		/// </summary>
		private IEnumerable<MonitoringPlan> MonitoringPlansFromDataObjects(IEnumerable<DataClassificationObject> batch)
		{
			return SupportedSourcesReader.SupportedMonitoringPlans(
				Configuration.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration.MonitoringPlans,
				batch);
		}

		private void InsertDataObjectBatch(IEnumerable<SharePointDataClassificationObject> batch, IReadOnlyCollection<int> classIds)
		{
			IterateObjects(batch, InsertObjectBatch, false, classIds);
		}

		/// <summary>
		/// Returns the total number of documents read across all sources. With writeStatus false
		/// the status writer is reset to an empty status; with true it starts from the stored one.
		/// Each source is read with the whole source set passed along.
		/// </summary>
		private int IterateObjects(IEnumerable<SharePointDataClassificationObject> batch, Action<HashSet<DataClassificationObject>> batchInsert,
			bool writeStatus, IReadOnlyCollection<int> classIds)
		{
			int batchSize = PageBatchReader.PageBatch;

			var status = new DataClassificationApiStatus();
			if (writeStatus)
			{
				status = ApiStatusReader.Read(ProductDataPathAccessor.ProductProgramDataPath);
			}

			ApiStatusWriter.Update(status);
			int count = 0;
			foreach (SharePointDataClassificationObject source in batch)
			{
				// Each source gets a fresh source status identified by its PageId and PageUrl.
				count += IterateSourceObjects(source, InitializeSourceApiStatus(source), batchSize, batch, batchInsert, classIds);
			}

			return count;
		}

		DataClassificationApiSourceStatus InitializeSourceApiStatus(DataClassificationObject source)
		{
			var result = new DataClassificationApiSourceStatus();
			result.ApiSourceDescriptor = new ApiSourceDescriptor
			{
				SourceId = source.PageId,
				SourceName = source.PageUrl,
			};
			return result;
		}

		/// <summary>
		/// Loads the site collection's folder hierarchy first so the parent reader can resolve
		/// document parents. It registers each page's documents before inserting them, then pops
		/// and writes the collected parent folders once all pages are done.
		/// </summary>
		private int IterateSourceObjects(SharePointDataClassificationObject source, DataClassificationApiSourceStatus apiStatus, int batchSize,
			IEnumerable<DataClassificationObject> dataSourceObjects, Action<HashSet<DataClassificationObject>> batchInsert, 
			IReadOnlyCollection<int> classIds)
		{
			int count = 0;
			LoadSiteCollectionFolderHierarchy(source);
			IEnumerable<DataObjectsResponse> retrieveDataResults = ApiDataReader.ReadDocuments(source.PageId, apiStatus, batchSize, dataSourceObjects, classIds);
			foreach (var documes in retrieveDataResults)
			{
				// Counted before batchInsert, which may remove unsupported objects from the same
				// set.
				int bachCount = documes.DataObjects.Count();
				LogWriter.TraceInformation("Num of tmpDataObjects {0}", bachCount);
				DataClassificationObjectParentReader.AddDocuments(documes.DataObjects);
				batchInsert(documes.DataObjects);
				count += bachCount;
			}
			var parentFolders = DataClassificationObjectParentReader.PopAllCachedParents();
			LogWriter.TraceInformation("Num of parentFolders {0}", parentFolders.Count);
			// Folders go straight to WriteObjectBatch, so they skip the monitoring-plan filter
			// applied to documents.
			WriteFoldersBatch(parentFolders);
			return count;
		}

		/// <summary>
		/// Loads SiteCollectionFolderMap SPDataClassification object and insert it in the cache
		/// </summary>
		private void LoadSiteCollectionFolderHierarchy(SharePointDataClassificationObject source)
		{
			using (new TimeDiagnostic(LogWriter, string.Format("Loading site collection map with site collection id {0}", source.ObjectId)))
			{
				DataClassificationObjectParentReader.LoadSiteCollectionFolderHierarchy(source);
			}
		}

		private void WriteApiStatus()
		{
			// Persists whatever status the API status writer accumulated during the upload.
			ApiStatusWriter.Write(ProductDataPathAccessor.ProductProgramDataPath);
		}

		private void WriteFoldersBatch(HashSet<DataClassificationObject> batch)
		{
			LogWriter.TraceInformation("Num of parent DataOjbects {0}", batch.Count());
			WriteObjectBatch(batch);
		}

		private void InsertObjectBatch(HashSet<DataClassificationObject> batch)
		{
			// If no object in the batch is known to the monitoring-plan updater, the batch is
			// skipped entirely, including the cancellation check.
			if (!RemoveUnsupportedObjects(batch))
				return;

			InsertObjects(batch);
			UpdateCategories();
			LogWriter.TraceInformation("Num of parent DataOjbects {0}", batch.Count());
			WriteObjectBatch(batch);
		}

		private bool RemoveUnsupportedObjects(HashSet<DataClassificationObject> batch)
		{
			// Removes items from the caller's set in place.
			batch.RemoveWhere(ObjectIsNotAddedToMonitoringPlanDataUpdater);
			return batch.Any();
		}

		private void WriteObjectBatch(IEnumerable<DataClassificationObject> batch)
		{
			try
			{
				// A failed retried bulk copy cancels before rethrowing; other exceptions reach the
				// upload's catch, which cancels as well.
				DataClassificationWriter.InsertBatch(batch);
			}
			catch (FailedRetrySqlBulkCopyDataWriterException)
			{
				Cancel();
				throw;
			}
		}

		private void InsertObjects(IEnumerable<DataClassificationObject> batch)
		{
			DataClassificationObject classificationObject = default;
			// Each object updates the categories cache, counts by class, scan info and
			// monitoring-plan data, which later steps of the upload read back.
			foreach (DataClassificationObject source in batch)
			{
				classificationObject = source;
				{
					CategoriesCache.Update(classificationObject);
					ObjectsCountByClasses.Update(classificationObject);
					DiscoveryScanWriter.UpdateDiscoveryScan(classificationObject);
					MonitoringPlanDataUpdater.Update(classificationObject);
				}
			}
		}

		private void UpdateCategories()
		{
			// Only checks the shared cancellation source between batches; the categories
			// themselves are updated in InsertObjects.
			Ellavan.DataClassification.Core.CancellationSource.CheckCancellationRequest(CancellationSource);
		}

		private void InsertClasses(IEnumerable<DataClassificationClass> classes)
		{
			DataClassificationWriter.Insert(GetSupportedClasses(classes));
		}

		private IEnumerable<DataClassificationClass> ReadClasses()
		{
			return ApiDataReader.ReadClasses();
		}

		private IEnumerable<DataClassificationClass> GetSupportedClasses(IEnumerable<DataClassificationClass> classes)
		{
			// Keeps a class only if its ClassId appears in the categories gathered from the
			// inserted objects.
			return classes.Where(IsClassSupportedByMonitoringPlans);
		}

		private void InsertObjectsCountByClasses()
		{
			DataClassificationWriter.InsertObjectsCountByClasses();
		}

		private void InsertProperties()
		{
			DataClassificationWriter.InsertProperties();
		}

		private void InsertFilters(IEnumerable<DataClassificationObject> batch)
		{
			DataClassificationWriter.InsertFilters(batch);
		}

		private void UpdateMonitoringPlans(IEnumerable<DataClassificationObject> batch)
		{
			DataClassificationWriter.Update(MonitoringPlansFromDataObjects(batch));
		}

		private bool ObjectIsNotAddedToMonitoringPlanDataUpdater(DataClassificationObject x)
		{
			// Used by RemoveWhere, so true means the object is dropped.
			return !MonitoringPlanDataUpdater.ItemExists(x);
		}

		private bool IsClassSupportedByMonitoringPlans(DataClassificationClass x)
		{
			return CategoriesCache.Categories
				.Contains(x.ClassId);
		}
	}
}
