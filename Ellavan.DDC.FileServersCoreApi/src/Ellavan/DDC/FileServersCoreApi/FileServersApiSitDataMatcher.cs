/*
 * Matches file-server classification data read from an API against the configured monitoring plans
 * and writes it to a database through a classification writer. Each public entry point first
 * resets the shared cancellation source, and most open the shared writer inside a using block. A
 * full upload reads the plan-filtered sources and starts a bulk copy. It inserts sources, then
 * pages documents per source through a consumer that filters, caches and inserts them, then
 * inserts classes, counts, properties and filters. It commits only if no cancel was raised. The
 * incremental path resumes each source from the stored paging state, enforces an object limit and
 * defers objects not ready for insert to a requirements cache. Per-source paging state is updated
 * after every page and written to disk only after a completed full upload.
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

namespace Ellavan.DDC.FileServersCoreApi
{
    public partial class FileServersApiSitDataMatcher : IStateInTimeDataMatcher, IDisposable
    {
        /// <summary>
        /// Shared by every run. Each public entry point resets it first, Cancel sets it, and
        /// UploadDataClassification and ThrowIfCanceled read it, so a cancel from an earlier run
        /// does not carry into the next one.
        /// </summary>
        CancellationSource cancellationSource = new CancellationSource();
        protected DataDiscoveryConfiguration Configuration { get; set; }
        protected IDataClassificationWriter DataClassificationWriter { get; set; }
        protected IObjectsCountByClasses ObjectsCountByClasses { get; set; }
        protected IDiscoveryScanWriter DiscoveryScanWriter { get; set; }
        protected IDataDiscoveryTableNamesAccessor TableNamesAccessor { get; set; }
        /// <summary>
        /// Collects the objects written during incremental batches and missing-folder reads. Its
        /// Paths count plus the next batch size is what CheckIncrementalUpdateLimit tests, and
        /// UpdateUploadedObjects and UpdateNestedCategories hand its paths to the writer.
        /// </summary>
        protected IDataClassificationPathsCache NewObjectsPathsCache { get; set; }
        protected IDataClassificationPageBatchReader PageBatchReader { get; set; }
        protected IDataDiscoveryDataSourceSupportedProperties DataSourceSupportedProperties { get; }
        protected ILogWriter LogWriter { get; }
        protected IDataObjectsRequirementsDescriptor DataObjectsRequirementsDescriptor { get; }
        private DiscoveryScanInfoAccessor discoveryScanInfoAccessor;

        DiscoveryScanInfoAccessor DiscoveryScanInfoAccessor
        {
            get { return discoveryScanInfoAccessor; }
            set { discoveryScanInfoAccessor = value; }
        }

        /// <summary>
        /// Built in the constructor. WriteBatch adds every written object to it, and
        /// CategoriesNeededForUpload keeps only the classes whose ClassId it already holds.
        /// </summary>
        private IDataClassificationCategoriesCache dataClassificationCategoriesCache;

        IDataClassificationCategoriesCache DataClassificationCategoriesCache
        {
            get { return dataClassificationCategoriesCache; }
            set { dataClassificationCategoriesCache = value; }
        }

        private DataDiscoverySupportedSourcesReader dataDiscoverySupportedSourcesReader;

        DataDiscoverySupportedSourcesReader DataDiscoverySupportedSourcesReader
        {
            get { return dataDiscoverySupportedSourcesReader; }
            set { dataDiscoverySupportedSourcesReader = value; }
        }

        /// <summary>
        /// WriteBatch updates it with each written object, and IsMissingDataObject asks it whether
        /// an object's item exists, so its state decides what later pages keep.
        /// </summary>
        private DataClassificationMonitoringPlanDataUpdater dataClassificationMonitoringPlanDataUpdater;

        DataClassificationMonitoringPlanDataUpdater DataClassificationMonitoringPlanDataUpdater
        {
            get { return dataClassificationMonitoringPlanDataUpdater; }
            set { dataClassificationMonitoringPlanDataUpdater = value; }
        }

        protected IDataFolderClassificationsReader FolderClassificationsReader { get; set; }
        /// <summary>
        /// Filled by a full upload, which copies the scan results from DiscoveryScanWriter after
        /// all inserts have run.
        /// </summary>
        public IDiscoveryScanInfoAccessor Status => DiscoveryScanInfoAccessor;
        private IDataClassificationApiDataReader apiDataReader;

        IDataClassificationApiDataReader ApiDataReader
        {
            get { return apiDataReader; }
            set { apiDataReader = value; }
        }

        private IDataClassificationApiStatusReader apiStatusReader;

        IDataClassificationApiStatusReader ApiStatusReader
        {
            get { return apiStatusReader; }
            set { apiStatusReader = value; }
        }

        private IDataClassificationApiStatusWriter apiStatusWriter;

        IDataClassificationApiStatusWriter ApiStatusWriter
        {
            get { return apiStatusWriter; }
            set { apiStatusWriter = value; }
        }

        /// <summary>
        /// Built over the same plan-data updater; ReadMissingFolders uses it to update missing
        /// folders against the given objects before they are written.
        /// </summary>
        private ClassificationUpdater newObjectsFilter;

        ClassificationUpdater NewObjectsFilter
        {
            get { return newObjectsFilter; }
            set { newObjectsFilter = value; }
        }

        /// <summary>
        /// Stores the injected collaborators and builds the caches, readers and updaters that the
        /// matcher owns. DataClassificationMonitoringPlanDataUpdater and LogWriter are assigned
        /// before NewObjectsFilter is built, because the filter takes both; building it earlier
        /// would hand it unset values.
        /// </summary>
        public FileServersApiSitDataMatcher(DataDiscoveryConfiguration configuration,
            IDataClassificationWriter dataClassificationWriter,
            IObjectsCountByClasses objectsCountByClasses,
            IDiscoveryScanWriter discoveryScanWriter,
            IDataDiscoveryTableNamesAccessor tableNamesAccessor,
            IDataClassificationPageBatchReader pageBatchReader,
            IMonitoringPlanItemEqualityComparerFactory mpItemEqualityComparerFactory,
            IDataDiscoveryDataSourceSupportedProperties dataSourceSupportedProperties,
            ILogWriter logWriter,
            IDataObjectsRequirementsDescriptor dataObjectsRequirementsDescriptor,
            IDataClassificationApiDataReader apiDataReader,
            IDataClassificationApiStatusReader apiStatusReader,
            IDataClassificationApiStatusWriter apiStatusWriter,
            IDataFolderClassificationsReader folderClassificationsReader)
        {
            Configuration = configuration;
            DataClassificationWriter = dataClassificationWriter;
            ObjectsCountByClasses = objectsCountByClasses;
            DiscoveryScanWriter = discoveryScanWriter;
            TableNamesAccessor = tableNamesAccessor;
            PageBatchReader = pageBatchReader;
            DataSourceSupportedProperties = dataSourceSupportedProperties;
            DiscoveryScanInfoAccessor = new DiscoveryScanInfoAccessor();
            DataClassificationCategoriesCache = new DataClassificationCategoriesCache();
            NewObjectsPathsCache = new DataClassificationPathsCache();
            DataDiscoverySupportedSourcesReader = new DataDiscoverySupportedSourcesReader(mpItemEqualityComparerFactory, logWriter);
            DataClassificationMonitoringPlanDataUpdater = new DataClassificationMonitoringPlanDataUpdater(Configuration, mpItemEqualityComparerFactory);
            LogWriter = logWriter;
            DataObjectsRequirementsDescriptor = dataObjectsRequirementsDescriptor;
            ApiDataReader = apiDataReader;
            ApiStatusReader = apiStatusReader;
            ApiStatusWriter = apiStatusWriter;
            FolderClassificationsReader = folderClassificationsReader;
            NewObjectsFilter = new ClassificationUpdater(tableNamesAccessor, DataClassificationMonitoringPlanDataUpdater, LogWriter);
        }

        /// <summary>
        /// Cancels the writer first, then raises the shared flag. A full upload in progress then
        /// skips EndBulkCopy, the status write and the shrink, and the next ThrowIfCanceled check
        /// in a page consumer sees the request.
        /// </summary>
        public void Cancel()
        {
            DataClassificationWriter.Cancel();
            cancellationSource.Cancel();
        }

        /// <summary>
        /// Disposes only the writer; the other disposable components are disposed by the using
        /// blocks in UploadDataClassification.
        /// </summary>
        public void Dispose()
        {
            DataClassificationWriter.Dispose();
        }

        public bool HasDeletedDataObjects()
        {
            DataClassificationReset();

            // Like the other entry points, this opens the shared writer and disposes it when the
            // block exits, so every call must Open it again.
            using (DataClassificationWriter)
            {
                DataClassificationWriter.Open();

                bool deletedDataObjects = false;
                return deletedDataObjects;
            }
        }

        public bool HasDeletedSources()
        {
            DataClassificationReset();

            using (DataClassificationWriter)
            {
                DataClassificationWriter.Open();

                // Passes the raw API source list, not the plan-filtered set that ReadSources
                // returns, so the writer compares against every source the API reports.
                bool deletedSources = DataClassificationWriter.HasDeletedSources(ApiDataReader.ReadSources());
                return deletedSources;
            }
        }

        public bool HasNewClassifiedDataObjects(LastScanStatus lastStatus)
        {
            DataClassificationReset();

            using (DataClassificationWriter)
            {
                DataClassificationWriter.Open();
                // The previous scan state is read from the product program data path, the same
                // place WriteApiStatus writes after a completed full upload. It is then compared
                // against the plan-filtered sources.
                var lastScan = ApiStatusReader.Read(ProductDataPathAccessor.ProductProgramDataPath);

                return ApiDataReader.HasNewClassifiedDataObjects(lastScan, ReadSources());
            }
        }

        public DataDiscoveryUploadMode HasNewMonitoringPlans()
        {
            DataClassificationReset();

            using (DataClassificationWriter)
            {
                DataClassificationWriter.Open();
                // The writer decides the upload mode from the monitoring plans that match the
                // current supported sources.
                DataDiscoveryUploadMode uploadMode = DataClassificationWriter.HasNewMonitoringPlans(GetSupportedMonitoringPlans(ReadSources()));
                return uploadMode;
            }
        }

        public void IncrementalUpload(LastScanStatus lastScanStatus)
        {
            DataClassificationReset();
            // Unlike the other entry points, the writer is not opened here before the incremental
            // upload starts.
            UploadNewDataObjects(lastScanStatus);
        }

        public int ReadDatabaseVersion()
        {
            DataClassificationReset();

            using (DataClassificationWriter)
            {
                DataClassificationWriter.Open();
                int version = DataClassificationWriter.ReadDatabaseVersion();
                return version;
            }
        }

        public void UpdateMonitoringPlans()
        {
            DataClassificationReset();

            using (DataClassificationWriter)
            {
                DataClassificationWriter.Open();
                var sources = ReadSources();
                // Pushes the monitoring plans matching the current sources into the writer as an
                // update rather than an insert.
                UpdateMonitoringPlanItems(sources);
            }
        }

        public void Upload()
        {
            DataClassificationReset();

            UploadDataClassification();
        }

        public void UploadSitData()
        {
            DataClassificationReset();

            using (DataClassificationWriter)
            {
                DataClassificationWriter.Open();
                // Always requests a complete SIT upload, without the HasSitUpload check that
                // UploadSitDataIfSupported applies to other upload modes.
                DataClassificationWriter.UploadSitData(DataDiscoveryUploadMode.ForceCompleteUpdate);
            }
        }

        /// <summary>
        /// Clears the cancellation flag. Every public entry point calls it first, except Cancel and
        /// Dispose.
        /// </summary>
        private void DataClassificationReset()
        {
            cancellationSource.Reset();
        }

        private void UploadDataClassification()
        {
            LogWriter.TraceInformation(DiscoveryScanProgress.Stage5);

            // The table names are refreshed for a complete update before the writer is opened.
            TableNamesAccessor.Update(DataDiscoveryUploadMode.ForceCompleteUpdate);

            // These using blocks dispose the writer and the shared counters, scan writer,
            // categories cache and folder reader when the upload ends, including on the early
            // return when no source is supported.
            using (DataClassificationWriter)
            using (var objectsCountByClasses = ObjectsCountByClasses)
            using (var discoveryScanWriter = DiscoveryScanWriter)
            using (var categoriesCache = DataClassificationCategoriesCache)
            using (var folderClassificationsReader = FolderClassificationsReader)
            {
                DataClassificationWriter.Open();

                var sources = ReadSources();

                // With no supported sources nothing is written and the bulk copy is never begun.
                if (!AnySources(sources))
                {
                    return;
                }

                try
                {
                    DataClassificationWriter.BeginBulkCopy();

                    InsertSources(sources);
                    // Classes are read once here, and their ids limit which documents InsertItems
                    // requests. InsertClasses must run after InsertItems, because
                    // CategoriesNeededForUpload keeps only classes found in the categories cache,
                    // which WriteBatch fills while items are written. Inserting classes first
                    // would find an empty cache and insert none.
                    var monitoringPlanItemReaderEnumerable = ReadClasses();
                    InsertItems(sources, monitoringPlanItemReaderEnumerable.Select(x => x.ClassId).ToHashSet());
                    InsertClasses(monitoringPlanItemReaderEnumerable);

                    InsertObjectsCountByClasses();
                    InsertProperties();
                    InsertFilters(sources);
                    // Copies the scan results gathered by WriteBatch into the accessor exposed
                    // through Status.
                    DiscoveryScanInfoAccessor.Copy(DiscoveryScanWriter);

                    // Committing the bulk copy, writing the API status file and shrinking the
                    // database happen only when no cancel was raised during the run. A cancelled
                    // run therefore never calls WriteApiStatus.
                    if (!cancellationSource.IsCancellationRequested)
                    {
                        DataClassificationWriter.EndBulkCopy();
                        WriteApiStatus();
                        ShrinkDatabase();
                    }
                }
                catch (Exception)
                {
                    // Any failure raises Cancel, so the writer and the flag reflect the abort
                    // before the exception propagates.
                    this.Cancel();
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads every source the API reports and keeps those the reader counts as supported by the
        /// configured monitoring plans. The result is a set, so the later Any and foreach run over
        /// the same collection.
        /// </summary>
        private HashSet<DataClassificationObject> ReadSources()
        {
            var supportedSourcesReader = DataDiscoverySupportedSourcesReader;
            var fileServersSources = ApiDataReader.ReadSources();

            var supportedSources = supportedSourcesReader.SupportedSources(
                fileServersSources,
                Configuration.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration.MonitoringPlans);
            return supportedSources;
        }

        /// <summary>
        /// Logs the skip and returns false on an empty sequence, so the caller can skip the upload.
        /// </summary>
        private bool AnySources(IEnumerable<DataClassificationObject> sources)
        {
            if (sources.Any())
            {
                return true;
            }

            LogWriter.TraceInformation("Skip data classification upload.");
            return false;
        }

        private void InsertSources(IEnumerable<DataClassificationObject> sources)
        {
            DataClassificationWriter.Insert(GetSupportedMonitoringPlans(sources));
        }

        /// <summary>
        /// Maps the sources to the configured monitoring plans that the reader counts as supported.
        /// Used for the insert, the update and the new-plans check.
        /// </summary>
        private IEnumerable<MonitoringPlan> GetSupportedMonitoringPlans(IEnumerable<DataClassificationObject> sources)
        {
            var supportedSourcesReader = DataDiscoverySupportedSourcesReader;

            var supportedMonitoringPlans = supportedSourcesReader.SupportedMonitoringPlans(
                Configuration.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration.MonitoringPlans,
                sources);
            return supportedMonitoringPlans;
        }

        /// <summary>
        /// Pages each source's documents into UploadItems without previous paging state. It then
        /// reads and writes the missing folders, passing the sources as the objects those folders
        /// are updated against.
        /// </summary>
        private void InsertItems(IEnumerable<DataClassificationObject> sources, IReadOnlyCollection<int> classesIdFilter)
        {
            ReadBatch(sources,
                UploadItems,
                false,
                classesIdFilter);

            ReadMissingFolders(sources);
        }

        /// <summary>
        /// Returns the number of documents read across all sources. Incremental runs resume from
        /// the status stored at the program data path. Full runs start from an empty status, so
        /// each source begins without a paging reference.
        /// </summary>
        private int ReadBatch(IEnumerable<DataClassificationObject> sources, Action<HashSet<DataClassificationObject>> itemConsumer, bool isIncrementalUpload, IReadOnlyCollection<int> classesIdFilter)
        {
            int pageBatch = PageBatchReader.PageBatch;

            var lastScan = new DataClassificationApiStatus();
            if (isIncrementalUpload)
            {
                lastScan = ApiStatusReader.Read(ProductDataPathAccessor.ProductProgramDataPath);
            }

            var apiSourcesStatus = new List<DataClassificationApiSourceStatus>();
            var documentsReadCount = default(int);
            foreach (var source in sources)
            {
                var sourceStatus = GetSourceStatus(lastScan, source);
                documentsReadCount += ReadDocumentsPage(source.PageId, sourceStatus, pageBatch, sources, itemConsumer, classesIdFilter);
                apiSourcesStatus.Add(sourceStatus);
            }

            // The status list is replaced, not merged, so sources absent from this run lose their
            // stored entry. Update records the status in the writer; the file itself is written
            // only by WriteApiStatus.
            lastScan.ApiSources = apiSourcesStatus;
            ApiStatusWriter.Update(lastScan);
            return documentsReadCount;
        }

        private DataClassificationApiSourceStatus GetSourceStatus(DataClassificationApiStatus lastScan, DataClassificationObject source)
        {
            
            // A source with no stored entry gets a fresh status keyed by its PageId and PageUrl.
            if (!ApiSourceStatusReader.TryRead(lastScan, source, out var sourceStatus))
            {
                return GetNewApiSourceStatus(source);
            }            

            return sourceStatus;
        }

        private DataClassificationApiSourceStatus GetNewApiSourceStatus(DataClassificationObject source)
        {
            var sourceStatus = new DataClassificationApiSourceStatus()
            {
                ApiSourceDescriptor = new ApiSourceDescriptor()
                {
                    SourceId = source.PageId,
                    SourceName = source.PageUrl,
                }
            };
            return sourceStatus;
        }

        /// <summary>
        /// Streams pages from the API for one source. Each page is counted before the consumer
        /// runs, and the consumer removes filtered objects from the set. The sum therefore reflects
        /// documents read, not written: a page of 100 with 30 filtered out still adds 100.
        /// </summary>
        private int ReadDocumentsPage(int sourceId, DataClassificationApiSourceStatus sourceStatus, int pageBatch, IEnumerable<DataClassificationObject> sources, Action<HashSet<DataClassificationObject>> itemConsumer, IReadOnlyCollection<int> classesIdFilter)
        {
            DataObjectsResponse dataObjects = default;

            var dataObjectsSum = default(int);
            foreach (DataObjectsResponse response in ApiDataReader.ReadDocuments(sourceId, sourceStatus, pageBatch, sources, classesIdFilter))
            {
                dataObjects = response;
                var count = dataObjects.DataObjects.Count();

                LogWriter.TraceInformation(DiscoveryScanProgress.DataObjectRead, count);

                itemConsumer(dataObjects.DataObjects);

                // The paging reference and index-rebuild marker are stored after the consumer
                // returns. If the consumer throws, the status still points at the last page that
                // was fully handled.
                StoreApiSourceStatus(sourceStatus, dataObjects);
                dataObjectsSum += count;
            }

            return dataObjectsSum;
        }

        private void StoreApiSourceStatus(DataClassificationApiSourceStatus sourceStatus, DataObjectsResponse dataObjects)
        {
            sourceStatus.ApiLastQueryParameters.PagingReference = dataObjects.PagingReference;
            sourceStatus.ApiLastQueryParameters.LastDatabaseIndexRebuild = dataObjects.LastDatabaseIndexRebuild;
        }

        private void WriteApiStatus()
        {
            ApiStatusWriter.Write(ProductDataPathAccessor.ProductProgramDataPath);
        }

        /// <summary>
        /// Full-upload page consumer. It filters the page in place, reads folder classifications,
        /// updates caches and counters, checks for a cancel, then inserts. Because the cancel check
        /// sits between the cache updates and the insert, a cancelled page has updated counters but
        /// is not inserted.
        /// </summary>
        private void UploadItems(HashSet<DataClassificationObject> dataObjects)
        {
            if (!FilterOutExisted(dataObjects))
                return;

            ReadFolderClassifications(dataObjects);
            WriteBatch(dataObjects);
            ThrowIfCanceled();
            LogWriter.TraceInformation(DiscoveryScanProgress.DataObjectUpload, dataObjects.Count());
            WriteBatchWithoutCancelation(dataObjects);
        }

        private void ReadFolderClassifications(HashSet<DataClassificationObject> dataObjects)
        {
            // Passes an empty array as the first argument, with the page as the second.
            FolderClassificationsReader.Read(new DataClassificationObject[0], dataObjects);
        }

        /// <summary>
        /// Removes, in place, every object whose monitoring plan item the updater does not report
        /// as existing. Returns false when nothing remains, so the caller skips the page.
        /// </summary>
        private bool FilterOutExisted(HashSet<DataClassificationObject> dataObjects)
        {
            dataObjects.RemoveWhere(IsMissingDataObject);
            return dataObjects.Any();
        }

        /// <summary>
        /// Inserts without checking the cancel flag. Only a
        /// FailedRetrySqlBulkCopyDataWriterException raises Cancel here; other exceptions pass
        /// through unchanged.
        /// </summary>
        private void WriteBatchWithoutCancelation(IEnumerable<DataClassificationObject> dataObjects)
        {
            try
            {
                DataClassificationWriter.InsertBatch(dataObjects);
            }
            catch (FailedRetrySqlBulkCopyDataWriterException)
            {
                Cancel();
                throw;
            }
        }

        private void InsertFilters(IEnumerable<DataClassificationObject> sources)
        {
            DataClassificationWriter.InsertFilters(sources);
        }

        /// <summary>
        /// For each object in order, updates the categories cache, the per-class counts, the scan
        /// statistics and the monitoring plan data. Nothing is inserted into the database here.
        /// </summary>
        private void WriteBatch(IEnumerable<DataClassificationObject> dataObjects)
        {
            DataClassificationObject dataObject = default;
            foreach (var o in dataObjects)
            {
                dataObject = o;

                DataClassificationCategoriesCache.Update(dataObject);

                ObjectsCountByClasses.Update(dataObject);

                DiscoveryScanWriter.UpdateDiscoveryScan(dataObject);

                DataClassificationMonitoringPlanDataUpdater.Update(dataObject);
            }
        }

        /// <summary>
        /// Delegates to CancellationSource.CheckCancellationRequest with the shared source.
        /// </summary>
        private void ThrowIfCanceled()
        {
            CancellationSource.CheckCancellationRequest(cancellationSource);
        }

        private void InsertClasses(IEnumerable<DataClassificationClass> classes)
        {
            DataClassificationWriter.Insert(CategoriesNeededForUpload(classes));
        }

        private IEnumerable<DataClassificationClass> ReadClasses()
        {
            var shareApiDataReader = ApiDataReader;

            var classes = shareApiDataReader.ReadClasses();
            return classes;
        }

        /// <summary>
        /// Keeps only classes whose ClassId is in the categories cache, that is, classes seen on an
        /// object that went through WriteBatch.
        /// </summary>
        private IEnumerable<DataClassificationClass> CategoriesNeededForUpload(IEnumerable<DataClassificationClass> classes)
        {
            return classes.Where(IsExistedClassificationCategory);
        }

        private void InsertObjectsCountByClasses()
        {
            DataClassificationWriter.InsertObjectsCountByClasses();
        }

        private void InsertProperties()
        {
            DataClassificationWriter.InsertProperties();
        }

        private void ShrinkDatabase()
        {
            DataClassificationWriter.ShrinkDatabase();
        }

        /// <summary>
        /// Closes an incremental run in this order: a SIT upload when supported, an update of
        /// per-class counts with the given object count and of the new paths, then deletion of
        /// hidden records.
        /// </summary>
        private void FinishIncrementalUpload(int dataObjectsCount)
        {
            UploadSitDataIfSupported(DataDiscoveryUploadMode.IncrementalUpdate);
            UpdateUploadedObjects(dataObjectsCount);
            DeleteHiddenRecords();
        }

        private void UploadSitDataIfSupported(DataDiscoveryUploadMode uploadMode)
        {
            if (DataSourceSupportedProperties.HasSitUpload)
                DataClassificationWriter.UploadSitData(uploadMode);
        }

        private void UpdateUploadedObjects(int dataObjectsCount)
        {
            UpdateObjectsCountByClasses(UpdateObjectsCountAction.ToUpdate, dataObjectsCount);
            DataClassificationWriter.Update(NewObjectsPathsCache.Paths);
        }

        private void UpdateObjectsCountByClasses(UpdateObjectsCountAction action, int dataObjectsCount)
        {
            DataClassificationWriter.UpdateObjectsCountByClasses(action, dataObjectsCount);
        }

        private void MarkAlreadyExistedDataObjectDeleted(HashSet<DataClassificationObject> dataObjects)
        {
            MarkAlreadyExistedDataObjectsDeleted(dataObjects);
            DeleteHiddenRecords();
        }

        private void UpdateNestedCategories()
        {
            DataClassificationWriter.UpdateNestedCategories(NewObjectsPathsCache.Paths);
        }

        /// <summary>
        /// Reads the folders that the reader reports as missing for the configuration and lets
        /// NewObjectsFilter update them against the given objects. It then logs the count and
        /// inserts them. The list is materialized, so the count, the insert and the caller's later
        /// use all see the same folders.
        /// </summary>
        private IEnumerable<DataClassificationObject> ReadMissingFolders(IEnumerable<DataClassificationObject> dataObjects)
        {
            var foldersReader = FolderClassificationsReader.MissingFoldersReader;
            var missingFolders = foldersReader.Read(Configuration).ToList();

            var missingFoldersCleaner = NewObjectsFilter;
            missingFoldersCleaner.UpdateObjects(missingFolders, dataObjects);

            LogWriter.TraceInformation(DiscoveryScanProgress.StageMissingMonitoringPlanFolderCheckCount, missingFolders.Count());

            WriteBatchWithoutCancelation(missingFolders);
            return missingFolders;
        }

        /// <summary>
        /// True when the updater has no item for the object; FilterOutExisted removes such objects.
        /// </summary>
        bool IsMissingDataObject(DataClassificationObject dataObject)
        {
            return !DataClassificationMonitoringPlanDataUpdater.ItemExists(dataObject);
        }

        bool IsExistedClassificationCategory(DataClassificationClass category)
        {
            return DataClassificationCategoriesCache.Categories.Contains(category.ClassId);
        }

        /// <summary>
        /// The same guard that UploadDataClassification uses: the bulk copy is committed only when
        /// no cancel was raised.
        /// </summary>
        void EndBulkCopyIfNotCanceled()
        {
            if (cancellationSource.IsCancellationRequested)
            {
                return;
            }

            DataClassificationWriter.EndBulkCopy();
        }

        private void UpdateMonitoringPlanItems(IEnumerable<DataClassificationObject> dataObjects)
        {
            DataClassificationWriter.Update(GetSupportedMonitoringPlans(dataObjects));
        }

        /// <summary>
        /// Incremental path. Returns documents read plus missing folders plus objects uploaded from
        /// the requirements cache. For example, 200 documents read, 5 folders and 10 cached objects
        /// give 215.
        /// </summary>
        private int UploadNewItems(LastScanStatus lastScanStatus, IEnumerable<DataClassificationObject> sources, IReadOnlyCollection<int> classesIdFilter)
        {
            LogWriter.TraceInformation(DiscoveryScanProgress.DataObjectUpload);

            var documentsReadCount = ReadBatch(sources, UploadNewBatch, true, classesIdFilter);

            var missingFolders = ReadMissingFolders(sources);
            // Missing folders join the new-object paths, so they are among the paths that
            // UpdateUploadedObjects and UpdateNestedCategories pass to the writer.
            NewObjectsPathsCache.Update(new HashSet<DataClassificationObject>(missingFolders));
            var result = documentsReadCount + missingFolders.Count();

            // The requirements must be read before UploadCachedRequirements, which inserts
            // whatever the descriptor then holds in CacheDataObjects.
            ReadRequiredObjectsCachedAsync();
            result = result + UploadCachedRequirements();
            return result;
        }

        /// <summary>
        /// Incremental page consumer. After filtering, the limit check counts the paths already
        /// collected plus this batch, before anything is written. Every filtered object is cached
        /// as a new path, but only those that FilterNextBatch finds ready are inserted now; the
        /// rest wait in the requirements cache.
        /// </summary>
        private void UploadNewBatch(HashSet<DataClassificationObject> dataClassificationObjects)
        {
            if (!FilterOutExisted(dataClassificationObjects))
                return;

            CheckIncrementalUpdateLimit(NewObjectsPathsCache.Paths.Count + dataClassificationObjects.Count);
            ReadFolderClassifications(dataClassificationObjects);
            WriteBatch(dataClassificationObjects);
            NewObjectsPathsCache.Update(dataClassificationObjects);
            ThrowIfCanceled();

            if (!FilterNextBatch(dataClassificationObjects))
                return;

            LogWriter.TraceInformation(DiscoveryScanProgress.DataObjectUpload, dataClassificationObjects.Count());
            WriteBatchWithoutCancelation(dataClassificationObjects);
        }

        /// <summary>
        /// Inserts the objects held in the requirements cache and returns how many there were, or 0
        /// when the cache is empty.
        /// </summary>
        private int UploadCachedRequirements()
        {
            var dataObjects = DataObjectsRequirementsDescriptor.CacheDataObjects;

            if (!dataObjects.Any())
            {
                return 0;
            }

            LogWriter.TraceInformation(DiscoveryScanProgress.DataObjectUpload, dataObjects.Count());

            WriteBatchWithoutCancelation(dataObjects);
            return dataObjects.Count;
        }

        void ReadRequiredObjectsCachedAsync()
        {
            DataObjectsRequirementsDescriptor.ReadCacheRequirements();
        }

        private void InsertMonitoringPlanItems(IEnumerable<DataClassificationClass> updatedClasses)
        {
            DataClassificationWriter.Update(CategoriesNeededForUpload(updatedClasses));
        }

        private void MarkAlreadyExistedDataObjectsDeleted(IEnumerable<DataClassificationObject> missingFolders)
        {
            LogWriter.TraceInformation(DiscoveryScanProgress.CleanningUpDatabase);
        }

        /// <summary>
        /// The TimeDiagnostic, built with the log writer and the duration progress entry, is
        /// disposed whether the delete returns or throws.
        /// </summary>
        private void DeleteHiddenRecords()
        {
            var timeDiagnostic = new TimeDiagnostic(LogWriter, DiscoveryScanProgress.CleanningUpDatabaseDuration);
            using (timeDiagnostic)
            {
                DataClassificationWriter.DeleteHiddenRecords();
            }
        }

        /// <summary>
        /// Throws only when the total strictly exceeds the configured limit. With a limit of 1000
        /// and 950 stored paths, a batch of 50 passes and a batch of 51 throws.
        /// </summary>
        void CheckIncrementalUpdateLimit(int dataObjectsCount)
        {
            if (dataObjectsCount > Configuration.CoreConfiguration.MatchingSettings.IncrementalUpdateDataObjectsLimit)
            {
                throw new IncrementalUpdateToManyDataObjectsException(
                    Configuration.CoreConfiguration.MatchingSettings.IncrementalUpdateDataObjectsLimit);
            }
        }

        /// <summary>
        /// Splits the batch: objects the descriptor does not report as ready are copied into the
        /// descriptor's cache and removed from the batch. Returns false when none are ready, so
        /// nothing is inserted for this page.
        /// </summary>
        private bool FilterNextBatch(HashSet<DataClassificationObject> dataObjects)
        {
            var dataObjectsCache = new HashSet<DataClassificationObject>(dataObjects);
            dataObjectsCache.RemoveWhere(dataObject => DataObjectsRequirementsDescriptor.ReadyForInsert(dataObject));

            DataObjectsRequirementsDescriptor.PutInCache(dataObjectsCache);
            dataObjects.ExceptWith(dataObjectsCache);
            return dataObjects.Any();
        }
    }
}
