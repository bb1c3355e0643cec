/*
 * Builds and refreshes a state-in-time store of classified data objects. It reads sources, classes
 * and data objects through the data reader, filters them by the configured monitoring plans and
 * supported classes, and bulk-writes them through the writer. Upload rebuilds everything, while
 * IncrementalUpload adds objects classified since the last scan, marks deleted ones and updates
 * counts and nested categories. Both page through objects in DataObjectsWalker, which shrinks the
 * page batch after read timeouts. The reader, writer and caches live in fields shared by every
 * method; each public call resets the cancellation flag first, and Cancel stops the reader, the
 * writer and any running walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Subclasses supply the dependencies through the constructor and may replace most of them
    /// through the protected setters below. They may also override SupportedSources.
    /// </summary>
    public abstract class StateInTimeDataMatcher : IStateInTimeDataMatcher, IDisposable
    {
        /// <summary>
        /// Shared cancellation flag. Cancel sets it, each public entry point resets it, and
        /// ThrowIfCancellationRequested checks it during walks. It also decides whether a bulk copy
        /// is ended.
        /// </summary>
        private readonly CancellationSource _cancellationSource = new CancellationSource();
        private DataDiscoveryConfiguration _configuration;
        private IDataClassificationDataReader _dataClassificationDataReader;
        private IDataClassificationWriter _dataClassificationWriter;
        private IObjectsCountByClasses _objectsCountByClasses;
        private IDiscoveryScanWriter _discoveryScanWriter;
        private IDataDiscoveryTableNamesAccessor _tableNamesAccessor;
        /// <summary>
        /// Collects the paths of objects added or deleted during an incremental upload. Later steps
        /// read it to update paths, missing classifications and nested categories.
        /// </summary>
        private IDataClassificationPathsCache _newObjectsPathsCache;
        private IDataClassificationPageBatchReader _pageBatchReader;
        private readonly IDataDiscoveryDataSourceSupportedProperties _dataSourceSupportedProperties;
        private IDataClassificationExceptionHandler _timeoutExceptionHandler;
        private readonly ILogWriter _logWriter;
        private readonly IDataObjectsRequirementsDescriptor _dataObjectsRequirementsDescriptor;
        private DiscoveryScanInfoAccessor _discoveryScanInfoAccessor;
        /// <summary>
        /// Filled by UpdateCaches as data objects are processed. IsClassSupported reads it, so
        /// classes can only be filtered after the objects have passed through the caches.
        /// </summary>
        private IDataClassificationCategoriesCache _dataClassificationCategoriesCache;
        private DataDiscoverySupportedSourcesReader _dataDiscoverySupportedSourcesReader;
        private DataClassificationMonitoringPlanDataUpdater _dataClassificationMonitoringPlanDataUpdater;

        protected StateInTimeDataMatcher(
            DataDiscoveryConfiguration configuration,
            IDataClassificationDataReader dataClassificationDataReader,
            IDataClassificationWriter dataClassificationWriter,
            IObjectsCountByClasses objectsCountByClasses,
            IDiscoveryScanWriter discoveryScanWriter,
            IDataDiscoveryTableNamesAccessor tableNamesAccessor,
            IDataClassificationPageBatchReader pageBatchReader,
            IMonitoringPlanItemEqualityComparerFactory mpItemEqualityComparerFactory,
            IDataDiscoveryDataSourceSupportedProperties dataSourceSupportedProperties,
            ILogWriter logWriter,
            IDataObjectsRequirementsDescriptor dataObjectsRequirementsDescriptor)
        {
            Configuration = configuration;
            _dataClassificationDataReader = dataClassificationDataReader;
            _dataClassificationWriter = dataClassificationWriter;
            _objectsCountByClasses = objectsCountByClasses;
            _discoveryScanWriter = discoveryScanWriter;
            _tableNamesAccessor = tableNamesAccessor;
            _pageBatchReader = pageBatchReader;
            _dataSourceSupportedProperties = dataSourceSupportedProperties;
            // These collaborators are built here rather than injected, so every instance starts
            // with empty caches and the SQL timeout handler.
            _discoveryScanInfoAccessor = new DiscoveryScanInfoAccessor();
            _dataClassificationCategoriesCache = new DataClassificationCategoriesCache();
            _newObjectsPathsCache = new DataClassificationPathsCache();
            _dataDiscoverySupportedSourcesReader = new DataDiscoverySupportedSourcesReader(mpItemEqualityComparerFactory, logWriter);
            _dataClassificationMonitoringPlanDataUpdater = new DataClassificationMonitoringPlanDataUpdater(Configuration, mpItemEqualityComparerFactory);
            // Its response to a read exception decides whether a walk retries with a smaller page
            // batch or rethrows.
            _timeoutExceptionHandler = new SqlTimeoutExceptionHandler();
            _logWriter = logWriter;
            _dataObjectsRequirementsDescriptor = dataObjectsRequirementsDescriptor;
        }

        /// <summary>
        /// The protected properties only wrap the fields. Setters let a subclass swap a
        /// collaborator, and the next operation uses the new one.
        /// </summary>
        protected DataDiscoveryConfiguration Configuration
        {
            get { return _configuration; }
            set { _configuration = value; }
        }

        protected IDataClassificationDataReader DataClassificationDataReader
        {
            get { return _dataClassificationDataReader; }
            set { _dataClassificationDataReader = value; }
        }

        protected IDataClassificationWriter DataClassificationWriter
        {
            get { return _dataClassificationWriter; }
            set { _dataClassificationWriter = value; }
        }

        protected IObjectsCountByClasses ObjectsCountByClasses
        {
            get { return _objectsCountByClasses; }
            set { _objectsCountByClasses = value; }
        }

        protected IDiscoveryScanWriter DiscoveryScanWriter
        {
            get { return _discoveryScanWriter; }
            set { _discoveryScanWriter = value; }
        }

        protected IDataDiscoveryTableNamesAccessor TableNamesAccessor
        {
            get { return _tableNamesAccessor; }
            set { _tableNamesAccessor = value; }
        }

        protected IDataClassificationPathsCache NewObjectsPathsCache
        {
            get { return _newObjectsPathsCache; }
            set { _newObjectsPathsCache = value; }
        }

        protected IDataClassificationPageBatchReader PageBatchReader
        {
            get { return _pageBatchReader; }
            set { _pageBatchReader = value; }
        }

        protected IDataDiscoveryDataSourceSupportedProperties DataSourceSupportedProperties
        {
            get { return _dataSourceSupportedProperties; }
        }

        protected IDataClassificationExceptionHandler TimeoutExceptionHandler
        {
            get { return _timeoutExceptionHandler; }
            set { _timeoutExceptionHandler = value; }
        }

        protected ILogWriter LogWriter
        {
            get { return _logWriter; }
        }

        protected IDataObjectsRequirementsDescriptor DataObjectsRequirementsDescriptor
        {
            get { return _dataObjectsRequirementsDescriptor; }
        }

        /// <summary>
        /// Full rebuild. The cancellation flag is reset first, so a Cancel from an earlier run does
        /// not stop this one.
        /// </summary>
        public void Upload()
        {
            RefreshCancellation();
            DoUpload();
        }

        /// <summary>
        /// lastScanStatus supplies the ClassifyDateTime that limits which objects count as new.
        /// </summary>
        public void IncrementalUpload(LastScanStatus lastScanStatus)
        {
            RefreshCancellation();
            DoIncrementalUpload(lastScanStatus);
        }

        public IDiscoveryScanInfoAccessor Status
        {
            get { return _discoveryScanInfoAccessor; }
        }

        /// <summary>
        /// Like the checks below, this opens both the reader and the writer and disposes them when
        /// the using block ends. The instances stay in their fields, so the next call opens the
        /// same objects again.
        /// </summary>
        public bool HasDeletedSources()
        {
            RefreshCancellation();
            using (DataClassificationDataReader)
            using (DataClassificationWriter)
            {
                DataClassificationDataReader.Open();
                DataClassificationWriter.Open();
                // The writer compares the sources it already holds against those the reader
                // returns now.
                return DataClassificationWriter.HasDeletedSources(DataClassificationDataReader.ReadSources());
            }
        }

        public bool HasNewClassifiedDataObjects(LastScanStatus lastStatus)
        {
            RefreshCancellation();
            using (DataClassificationDataReader)
            using (DataClassificationWriter)
            {
                DataClassificationDataReader.Open();
                DataClassificationWriter.Open();
                // Only sources that pass the monitoring-plan filter in SupportedSources are
                // checked.
                return DataClassificationDataReader.HasNewClassifiedDataObjects(lastStatus.ClassifyDateTime, SupportedSources());
            }
        }

        public bool HasDeletedDataObjects()
        {
            RefreshCancellation();
            using (DataClassificationDataReader)
            using (DataClassificationWriter)
            {
                DataClassificationDataReader.Open();
                DataClassificationWriter.Open();
                return DataClassificationDataReader.HasDeletedDataObjects(SupportedSources());
            }
        }

        /// <summary>
        /// Returns an upload mode rather than a bool, so the writer decides what kind of update the
        /// new plans need.
        /// </summary>
        public DataDiscoveryUploadMode HasNewMonitoringPlans()
        {
            RefreshCancellation();
            using (DataClassificationDataReader)
            using (DataClassificationWriter)
            {
                DataClassificationDataReader.Open();
                DataClassificationWriter.Open();
                return DataClassificationWriter.HasNewMonitoringPlans(SupportedMonitoringPlans(SupportedSources()));
            }
        }

        /// <summary>
        /// Unlike the private overload used by incremental uploads, this always forces a complete
        /// SIT upload and does not check HasSitUpload.
        /// </summary>
        public void UploadSitData()
        {
            RefreshCancellation();
            using (DataClassificationWriter)
            {
                DataClassificationWriter.Open();
                DataClassificationWriter.UploadSitData(DataDiscoveryUploadMode.ForceCompleteUpdate);
            }
        }

        public int ReadDatabaseVersion()
        {
            RefreshCancellation();
            using (DataClassificationWriter)
            {
                DataClassificationWriter.Open();
                return DataClassificationWriter.ReadDatabaseVersion();
            }
        }

        public void UpdateMonitoringPlans()
        {
            RefreshCancellation();
            using (DataClassificationDataReader)
            using (DataClassificationWriter)
            {
                DataClassificationDataReader.Open();
                DataClassificationWriter.Open();
                UpdateMonitoringPlansImpl(SupportedSources());
            }
        }

        /// <summary>
        /// Keeps only the sources that match the monitoring plans in the user configuration. Every
        /// upload, check and walk uses this set, so an override changes the scope of all of them.
        /// </summary>
        protected virtual HashSet<DataClassificationObject> SupportedSources()
        {
            return _dataDiscoverySupportedSourcesReader.SupportedSources(
                DataClassificationDataReader.ReadSources(),
                Configuration.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration.MonitoringPlans);
        }

        /// <summary>
        /// The reverse direction: picks the configured monitoring plans that have a matching entry
        /// among the given sources.
        /// </summary>
        private IEnumerable<MonitoringPlan> SupportedMonitoringPlans(IEnumerable<DataClassificationObject> supplementarySources)
        {
            return _dataDiscoverySupportedSourcesReader.SupportedMonitoringPlans(
                Configuration.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration.MonitoringPlans,
                supplementarySources);
        }

        private void RefreshCancellation()
        {
            _cancellationSource.Reset();
        }

        /// <summary>
        /// Full upload. The order matters: objects must pass through UpdateCaches before
        /// InsertClasses runs, because the class filter reads the categories those caches collect.
        /// </summary>
        private void DoUpload()
        {
            LogWriter.TraceInformation("Upload data...");
            // Sets the table names for a complete update before any read or write.
            TableNamesAccessor.Update(DataDiscoveryUploadMode.ForceCompleteUpdate);

            // These using blocks dispose the reader, the writer, the count collector, the scan
            // writer and the categories cache when the upload ends, even though all of them stay
            // in fields.
            using (var reader = DataClassificationDataReader)
            using (var writer = DataClassificationWriter)
            using (var serverObjectsCountByClasses = ObjectsCountByClasses)
            using (var discoveryScanWriter = DiscoveryScanWriter)
            using (var dataClassificationCategoriesCache = _dataClassificationCategoriesCache)
            {
                reader.Open();
                writer.Open();

                var sources = SupportedSources();
                // With no supported sources, the method returns before the bulk copy begins, so
                // nothing is written.
                if (!ValidateSources(sources)) return;

                try
                {
                    writer.BeginBulkCopy();

                    InsertSources(sources);

                    var dataClassificationClasses = ReadClasses();
                    var supportedClassIds = dataClassificationClasses.Select(c => c.ClassId).ToHashSet();

                    // Walks every object of the sources and inserts them batch by batch. The
                    // classes and counts are inserted after this because they depend on what the
                    // walk collected.
                    UpdateDataObjects(sources, supportedClassIds);
                    InsertClasses(dataClassificationClasses);
                    InsertCountByClassesIntoWriter();
                    InsertPropertiesIntoWriter();
                    InsertFiltersIntoWriter(sources);

                    // Copies the scan statistics gathered while the objects were processed into
                    // the status accessor exposed by Status.
                    _discoveryScanInfoAccessor.Copy(DiscoveryScanWriter);

                    // A cancelled run skips EndBulkCopy and ShrinkDatabase, so a partial copy is
                    // never finalised.
                    if (!_cancellationSource.IsCancellationRequested)
                    {
                        DataClassificationWriter.EndBulkCopy();
                        DataClassificationWriter.ShrinkDatabase();
                    }
                }
                catch (Exception)
                {
                    // Any failure cancels the reader, the writer and the flag before rethrowing,
                    // which keeps the bulk copy from being ended elsewhere.
                    Cancel();
                    throw;
                }
            }
        }

        private bool ValidateSources(IEnumerable<DataClassificationObject> sources)
        {
            if (!sources.Any())
            {
                LogWriter.TraceInformation("Valid sources are missing");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Incremental upload. It inserts new objects inside a bulk copy, then updates counts and
        /// paths, marks deleted objects and updates nested categories. These later steps run
        /// outside the bulk copy.
        /// </summary>
        private void DoIncrementalUpload(LastScanStatus lastScanStatus)
        {
            LogWriter.TraceInformation("Incremental upload of data...");
            // Switches the table names to incremental mode before the reader and writer are
            // opened.
            TableNamesAccessor.Update(DataDiscoveryUploadMode.IncrementalUpdate);

            using (var reader = DataClassificationDataReader)
            using (var writer = DataClassificationWriter)
            using (var serverObjectsCountByClasses = ObjectsCountByClasses)
            using (var discoveryScanWriter = DiscoveryScanWriter)
            using (var dataClassificationCategoriesCache = _dataClassificationCategoriesCache)
            using (var newObjectsPathsCache = _newObjectsPathsCache)
            using (var objectsRequirementsDescriptor = DataObjectsRequirementsDescriptor)
            {
                reader.Open();
                writer.Open();

                var sources = SupportedSources();
                if (!ValidateSources(sources)) return;

                // Clears hidden records before new data arrives. The same clean-up runs again
                // after the added-object and deleted-object steps.
                DeleteHiddenRecords();

                int addedObjectsCount;

                // BeginBulkCopy and EndBulkCopyIfNotCancelled are passed as a pair, so the copy is
                // not ended when the run was cancelled.
                using (new AcquiredFuncInvocation(DataClassificationWriter.BeginBulkCopy, EndBulkCopyIfNotCancelled))
                {
                    var supportedClasses = ReadClasses();
                    var supportedClassIds = supportedClasses.Select(c => c.ClassId).ToHashSet();

                    // Returns how many objects were inserted, including deferred ones that were
                    // uploaded from the requirements cache. That total is later applied to the
                    // class counts.
                    addedObjectsCount = UploadDataObjects(lastScanStatus, sources, supportedClassIds);
                    // Classes are updated only after the walk, because IsClassSupported depends on
                    // the categories the walk collected.
                    UpdateClasses(supportedClasses);
                    InsertPropertiesIntoWriter();
                    InsertFiltersIntoWriter(sources);

                    _discoveryScanInfoAccessor.Copy(DiscoveryScanWriter);
                }

                // These run after the bulk copy block. Added objects are counted first, then
                // deleted objects are walked, and both add their paths to NewObjectsPathsCache,
                // which UpdateNestedCategories reads last.
                UpdateAddedObjects(addedObjectsCount);
                UpdateDeletedObjects(sources);
                UpdateNestedCategories();

                ShrinkDatabase();
            }
        }

        private void ShrinkDatabase()
        {
            DataClassificationWriter.ShrinkDatabase();
        }

        private void UpdateDeletedObjects(HashSet<DataClassificationObject> sources)
        {
            DeleteDataObjects(sources);
            DeleteHiddenRecords();
        }

        /// <summary>
        /// The SIT upload happens only if the data source supports it. The counts are then raised
        /// by the number of added objects, and the collected paths are written.
        /// </summary>
        private void UpdateAddedObjects(int addedObjectsCount)
        {
            UploadSitData(DataDiscoveryUploadMode.IncrementalUpdate);
            UpdateNewDataObjectsCount(addedObjectsCount);
            DeleteHiddenRecords();
        }

        private void InsertSources(IEnumerable<DataClassificationObject> sources)
        {
            DataClassificationWriter.Insert(SupportedMonitoringPlans(sources));
        }

        private void UpdateMonitoringPlansImpl(IEnumerable<DataClassificationObject> sources)
        {
            DataClassificationWriter.Update(SupportedMonitoringPlans(sources));
        }

        /// <summary>
        /// Only classes whose id appears among the categories collected from data objects are
        /// inserted.
        /// </summary>
        private void InsertClasses(IEnumerable<DataClassificationClass> dataClassificationClasses)
        {
            DataClassificationWriter.Insert(ApplyClassesFilter(dataClassificationClasses));
        }

        private void UpdateClasses(IEnumerable<DataClassificationClass> dataClassificationClasses)
        {
            DataClassificationWriter.Update(ApplyClassesFilter(dataClassificationClasses));
        }

        private IEnumerable<DataClassificationClass> ReadClasses()
        {
            return DataClassificationDataReader.ReadClasses();
        }

        private IEnumerable<DataClassificationClass> ApplyClassesFilter(IEnumerable<DataClassificationClass> dataClassificationClasses)
        {
            return dataClassificationClasses.Where(IsClassSupported);
        }

        private void InsertFiltersIntoWriter(IEnumerable<DataClassificationObject> sources)
        {
            DataClassificationWriter.InsertFilters(sources);
        }

        private void InsertCountByClassesIntoWriter()
        {
            DataClassificationWriter.InsertObjectsCountByClasses();
        }

        private void UpdateCountByClassesInWriter(UpdateObjectsCountAction objectAction, int idDataObjectsCount)
        {
            DataClassificationWriter.UpdateObjectsCountByClasses(objectAction, idDataObjectsCount);
        }

        private void InsertPropertiesIntoWriter()
        {
            DataClassificationWriter.InsertProperties();
        }

        /// <summary>
        /// Removes from the set, in place, every object that no monitoring-plan item covers.
        /// Returns false when the batch ends up empty, so callers skip it.
        /// </summary>
        private bool ApplyDataObjectFilter(HashSet<DataClassificationObject> dataObjects)
        {
            dataObjects.RemoveWhere(IsDataObjectNotMonitored);
            return dataObjects.Any();
        }

        private void UploadSitData(DataDiscoveryUploadMode uploadMode)
        {
            // Data sources without SIT support skip this step silently.
            if (!DataSourceSupportedProperties.HasSitUpload) return;
            DataClassificationWriter.UploadSitData(uploadMode);
        }

        /// <summary>
        /// Walks the objects classified after lastStatus.ClassifyDateTime. It then fills in missing
        /// nested classifications for the collected paths, reloads the requirements and inserts the
        /// objects that were held back.
        /// </summary>
        private int UploadDataObjects(LastScanStatus lastStatus, IEnumerable<DataClassificationObject> sources,
            IReadOnlyCollection<int> supportedClassIds)
        {
            LogWriter.TraceInformation("Add new Data objects...");

            var addedObjectsCount = DataObjectsWalker(
                sources,
                (minId, batch) => DataClassificationDataReader.ReadNewDataObjects(minId, batch, lastStatus.ClassifyDateTime, sources),
                data => UploadNewDataObjectsBatch(data, supportedClassIds),
                (minId, hasData) => IsObjectsWalkAvailable(minId, hasData, sources));

            UpdateMissingClassifications(NewObjectsPathsCache.Paths);
            UpdateRequirements();

            // Deferred objects are uploaded only after ReadCacheRequirements, and their count is
            // added to the walk's total.
            return addedObjectsCount + UploadCachedCinfigurationDataObjects();
        }

        /// <summary>
        /// Decides whether a walk goes on. A page with data always continues. An empty page
        /// continues only while the largest object index in the sources is still above the current
        /// lower bound, so gaps in the ids are stepped over.
        /// </summary>
        private bool IsObjectsWalkAvailable(int minDataObjectIndex, bool hasData, IEnumerable<DataClassificationObject> sources)
        {
            if (hasData) return true;
            return DataClassificationDataReader.ReadMaxDataObjectIndex(sources) > minDataObjectIndex;
        }

        /// <summary>
        /// Deleted objects are walked with the same paging; the walk's returned count is not used
        /// here.
        /// </summary>
        private void DeleteDataObjects(IEnumerable<DataClassificationObject> sources)
        {
            LogWriter.TraceInformation("Delete data objects...");

            DataObjectsWalker(
                sources,
                (minId, batch) => DataClassificationDataReader.ReadDeletedDataObjects(minId, batch, sources),
                UpdateDeletedDataObjects,
                (minId, hasData) => IsObjectsWalkAvailable(minId, hasData, sources));
        }

        private void UpdateNewDataObjectsCount(int idDataObjectsCount)
        {
            UpdateCountByClassesInWriter(UpdateObjectsCountAction.ToUpdate, idDataObjectsCount);
            DataClassificationWriter.Update(NewObjectsPathsCache.Paths);
        }

        private void UpdateNestedCategories()
        {
            DataClassificationWriter.UpdateNestedCategories(NewObjectsPathsCache.Paths);
        }

        /// <summary>
        /// Each batch is filtered by monitoring plan, checked against the incremental limit, given
        /// its classifications, filtered by class and recorded in the caches. Objects that are not
        /// ready to insert are deferred, and the rest are inserted.
        /// </summary>
        private void UploadNewDataObjectsBatch(HashSet<DataClassificationObject> dataObjects,
            IReadOnlyCollection<int> supportedClassIds)
        {
            if (!ApplyDataObjectFilter(dataObjects)) return;

            // The limit covers the paths already collected plus this batch. Example: with a limit
            // of 10000, 9500 cached paths and a batch of 600, the total is 10100 and the upload
            // throws.
            UpdateStatistics(NewObjectsPathsCache.Paths.Count + dataObjects.Count);

            DataClassificationDataReader.ReadClassifications(dataObjects);

            ApplyClassesFilters(dataObjects, supportedClassIds);
            UpdateCaches(dataObjects);
            // Paths are recorded even for objects that get deferred below, so they take part in
            // the later path and nested-category updates.
            NewObjectsPathsCache.Update(dataObjects);

            // Checked after the caches are updated and before anything is written, so a cancelled
            // run writes no part of this batch.
            ThrowIfCancellationRequested();

            if (!UploadObjectsBatch(dataObjects)) return;

            LogWriter.TraceInformation("Objects currently added to State-In-Time Data: {0}", dataObjects.Count());
            UpdateDataObjects(dataObjects);
        }

        /// <summary>
        /// Objects that the requirements descriptor does not yet accept are moved into its cache
        /// and removed from the batch in place. Example: a batch of 5 where 2 are not ready leaves
        /// 3 to insert. Returns whether anything is left.
        /// </summary>
        private bool UploadObjectsBatch(HashSet<DataClassificationObject> dataObjects)
        {
            var cacheObjects = new HashSet<DataClassificationObject>(dataObjects);
            cacheObjects.RemoveWhere(x => DataObjectsRequirementsDescriptor.ReadyForInsert(x));

            DataObjectsRequirementsDescriptor.PutInCache(cacheObjects);
            dataObjects.ExceptWith(cacheObjects);

            return dataObjects.Any();
        }

        /// <summary>
        /// Inserts every object that UploadObjectsBatch deferred during the walk and returns how
        /// many there were, or 0 when none were deferred.
        /// </summary>
        private int UploadCachedCinfigurationDataObjects()
        {
            var cacheObjects = DataObjectsRequirementsDescriptor.CacheDataObjects;
            if (!cacheObjects.Any()) return 0;

            LogWriter.TraceInformation("Objects currently added to State-In-Time Data: {0}", cacheObjects.Count());
            UpdateDataObjects(cacheObjects);

            return cacheObjects.Count;
        }

        private void UpdateRequirements()
        {
            DataObjectsRequirementsDescriptor.ReadCacheRequirements();
        }

        /// <summary>
        /// Throws IncrementalUpdateToManyDataObjectsException when the count exceeds the configured
        /// limit. A count equal to the limit is allowed.
        /// </summary>
        private void UpdateStatistics(int requiredToUploadDataObjectsCount)
        {
            var uploadData = requiredToUploadDataObjectsCount;

            if (uploadData > Configuration.CoreConfiguration.MatchingSettings.IncrementalUpdateDataObjectsLimit)
            {
                throw new IncrementalUpdateToManyDataObjectsException(
                    Configuration.CoreConfiguration.MatchingSettings.IncrementalUpdateDataObjectsLimit);
            }
        }

        /// <summary>
        /// A fresh paths cache holds only this batch's paths, so only they are marked for deletion.
        /// The class counts are lowered by the batch size, and the paths are also merged into
        /// NewObjectsPathsCache for the nested-category update.
        /// </summary>
        private void UpdateDeletedDataObjects(HashSet<DataClassificationObject> dataObjects)
        {
            var pathsCache = new DataClassificationPathsCache();

            pathsCache.Update(dataObjects);
            DataClassificationWriter.UpdateToDelete(pathsCache.Paths);
            UpdateCountByClassesInWriter(UpdateObjectsCountAction.ToDelete, dataObjects.Count);

            NewObjectsPathsCache.Update(dataObjects);
        }

        /// <summary>
        /// Full-upload walk: it reads every object of the sources, not only new ones, then fills in
        /// missing classifications of nested objects for everything that was read.
        /// </summary>
        private void UpdateDataObjects(IEnumerable<DataClassificationObject> sources,
            IReadOnlyCollection<int> supportedClassIds)
        {
            DataObjectsWalker(
                sources,
                (minId, batch) => DataClassificationDataReader.Read(minId, batch, sources),
                data => UpdateDataObjectsBatch(data, supportedClassIds),
                (minId, hasData) => IsObjectsWalkAvailable(minId, hasData, sources));

            UpdateMissingClassifications();
        }

        /// <summary>
        /// Does the same as the incremental batch handler, but without the limit check, path
        /// collection or deferral, so every object that survives the filters is inserted.
        /// </summary>
        private void UpdateDataObjectsBatch(HashSet<DataClassificationObject> dataObjects,
            IReadOnlyCollection<int> supportedClassIds)
        {
            if (!ApplyDataObjectFilter(dataObjects)) return;

            DataClassificationDataReader.ReadClassifications(dataObjects);

            ApplyClassesFilters(dataObjects, supportedClassIds);
            UpdateCaches(dataObjects);

            ThrowIfCancellationRequested();

            LogWriter.TraceInformation("Objects currently added to State-In-Time Data: {0}", dataObjects.Count());
            UpdateDataObjects(dataObjects);
        }

        private void ApplyClassesFilters(HashSet<DataClassificationObject> dataObjects,
            IReadOnlyCollection<int> supportedClassIds)
        {
            // Each object keeps only supported class ids, and objects left with none are dropped.
            // Example: {3, 7} with supported {7} becomes {7}, while {3} removes the object.
            dataObjects.ForEach(dataObject => dataObject.Classifications.RemoveAll(classId => !supportedClassIds.Contains(classId)));
            dataObjects.RemoveWhere(dataObject => !dataObject.Classifications.Any());
        }

        private void UpdateDataObjects(IEnumerable<DataClassificationObject> dataObjects)
        {
            try
            {
                // A FailedRetrySqlBulkCopyDataWriterException cancels everything before it is
                // rethrown, so the surrounding bulk copy is not ended.
                DataClassificationWriter.InsertBatch(dataObjects);
            }
            catch (FailedRetrySqlBulkCopyDataWriterException)
            {
                Cancel();
                throw;
            }
        }

        /// <summary>
        /// Each object updates the categories, class counts, discovery scan and monitoring-plan
        /// data. The counts are traced once per batch, not once per object.
        /// </summary>
        private void UpdateCaches(IEnumerable<DataClassificationObject> dataObjects)
        {
            foreach (var dataObject in dataObjects)
            {
                _dataClassificationCategoriesCache.Update(dataObject);
                ObjectsCountByClasses.Update(dataObject);
                DiscoveryScanWriter.UpdateDiscoveryScan(dataObject);
                _dataClassificationMonitoringPlanDataUpdater.Update(dataObject);
            }

            Ellavan.DataClassification.Core.ObjectsCountByClasses.TraceObjectsCountByClasses(ObjectsCountByClasses, LogWriter);
        }

        /// <summary>
        /// Runs one page read. On a SQL page-read timeout, while the page batch is still above its
        /// minimum, the batch is recalculated and null is returned with recalculatePageBatch set.
        /// Every other failure is rethrown.
        /// </summary>
        private HashSet<DataClassificationObject> UploadDataObjects(Func<HashSet<DataClassificationObject>> readDataObjects,
            out bool recalculatePageBatch)
        {
            HashSet<DataClassificationObject> dataObjects = null;
            recalculatePageBatch = false;

            try
            {
                dataObjects = readDataObjects();
            }
            catch (Exception e)
            {
                LogWriter.TraceError(string.Format("Failed to read data objects due to exception '{0}'", e));

                if (TimeoutExceptionHandler.Handle(e) == ExceptionResponse.SqlPageReaderTimeout && !PageBatchReader.HasMinimumPageBatch())
                {
                    PageBatchReader.Recalculate();
                    recalculatePageBatch = true;
                    dataObjects = null;
                }
                else
                {
                    throw;
                }
            }

            return dataObjects;
        }

        private void ThrowIfCancellationRequested()
        {
            CancellationSource.CheckCancellationRequest(_cancellationSource);
        }

        private void DeleteHiddenRecords()
        {
            using (new TimeDiagnostic(LogWriter, null))
            {
                DataClassificationWriter.DeleteHiddenRecords();
            }
        }

        /// <summary>
        /// Pages through objects by PageId. Each request covers the range (lower bound, lower bound
        /// + page batch], and the lower bound starts one below the smallest index so that the first
        /// object is included.
        /// </summary>
        private int DataObjectsWalker(IEnumerable<DataClassificationObject> sources,
            Func<int, int, HashSet<DataClassificationObject>> readDataObjects,
            Action<HashSet<DataClassificationObject>> uploadDataObjectsBatch,
            Func<int, bool, bool> isObjectsWalkAvailable)
        {
            var batchNumber = 1;
            var objectsCount = 0;

            PageBatchReader.Reset();

            // Example: a smallest index of 1 with a page batch of 1000 gives a first range of (0,
            // 1000].
            var minDataObjectIndex = DataClassificationDataReader.ReadMinDataObjectIndex(sources) - 1;

            while (true)
            {
                ThrowIfCancellationRequested();

                var pageBatch = PageBatchReader.PageBatch;

                LogWriter.TraceInformation(
                    "Requesting {0} - {1} data objects. Data Object Id Filter: ({2}, {3}]",
                    (batchNumber - 1) * pageBatch, batchNumber * pageBatch, minDataObjectIndex, minDataObjectIndex + pageBatch);

                var dataObjects = UploadDataObjects(
                    () => readDataObjects(minDataObjectIndex, pageBatch),
                    out var recalculatePageBatch);

                // A retry keeps the same lower bound and uses the smaller batch. The returned set
                // is null only in this case, so the code below never sees null.
                if (recalculatePageBatch) continue;

                var hasData = dataObjects.Any();

                if (!isObjectsWalkAvailable(minDataObjectIndex, hasData)) break;

                var readObjectsCount = dataObjects.Count();
                LogWriter.TraceInformation("Objects read: {0}", readObjectsCount);

                // The next bound is taken before the batch handler runs, because the handlers
                // remove objects from the set. If the highest PageId read is 987, the next range
                // starts after 987. An empty page moves the bound forward by one page batch.
                var nextMinDataObjectIndex = dataObjects.Any() ? dataObjects.Select(x => x.PageId).Max() : minDataObjectIndex + pageBatch;

                uploadDataObjectsBatch(dataObjects);

                batchNumber++;
                minDataObjectIndex = nextMinDataObjectIndex;
                // The returned total counts objects left in the set after the batch handler, so it
                // excludes objects dropped by the filters or deferred.
                objectsCount += dataObjects.Count();
            }

            return objectsCount;
        }

        /// <summary>
        /// Used by the full upload: it reads the objects whose nested classifications are missing
        /// and writes their classifications, without limiting them to any paths.
        /// </summary>
        private void UpdateMissingClassifications()
        {
            var dataObjects = DataClassificationDataReader.ReadMissingClassificationsCache().ToList();

            LogWriter.TraceInformation("Classifications field of nested data objects currently updated: {0}", dataObjects.Count());
            DataClassificationWriter.InsertClassificationsOfNestedObjects(dataObjects);
        }

        /// <summary>
        /// Incremental variant: limited to the paths collected in this run, which are passed to
        /// both the reader and the writer.
        /// </summary>
        private void UpdateMissingClassifications(HashSet<DataClassificationPathCache> pathsCache)
        {
            var dataObjects = DataClassificationDataReader.ReadMissingClassificationsCache(pathsCache).ToList();

            LogWriter.TraceInformation("Classifications field of nested data objects currently updated: {0}", dataObjects.Count());
            DataClassificationWriter.InsertClassificationsOfNestedObjects(dataObjects, pathsCache);
        }

        /// <summary>
        /// Cancels the reader and the writer first, then sets the flag that the walk loop and the
        /// batch handlers check.
        /// </summary>
        public void Cancel()
        {
            DataClassificationDataReader.Cancel();
            DataClassificationWriter.Cancel();
            _cancellationSource.Cancel();
        }

        /// <summary>
        /// Disposes only the reader and the writer; the caches and other collaborators are left
        /// alone.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)DataClassificationDataReader).Dispose();
            ((IDisposable)DataClassificationWriter).Dispose();
        }

        /// <summary>
        /// Ends the incremental bulk copy only when no Cancel has been requested since the last
        /// reset.
        /// </summary>
        private void EndBulkCopyIfNotCancelled()
        {
            if (_cancellationSource.IsCancellationRequested) return;

            DataClassificationWriter.EndBulkCopy();
        }

        private bool IsClassSupported(DataClassificationClass dataClassificationClass)
        {
            return _dataClassificationCategoriesCache.Categories.Contains(dataClassificationClass.ClassId);
        }

        /// <summary>
        /// An object is not monitored when no monitoring-plan item matches it;
        /// ApplyDataObjectFilter removes such objects.
        /// </summary>
        private bool IsDataObjectNotMonitored(DataClassificationObject dataObject)
        {
            return !_dataClassificationMonitoringPlanDataUpdater.ItemExists(dataObject);
        }
    }
}
