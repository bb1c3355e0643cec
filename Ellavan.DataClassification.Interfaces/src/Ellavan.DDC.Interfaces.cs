/*
 * Declares the contracts of a data-classification pipeline. Readers return state-in-time and
 * classification rows in pages, a matcher drives full, incremental and state-in-time uploads, and
 * a writer stores classes, objects, per-class counts and monitoring plans. Around them sit
 * settings, status, path-cache, page-batch and event-observer contracts. Several matcher members
 * (HasDeletedSources, HasNewMonitoringPlans, UploadSitData, ReadDatabaseVersion) have writer
 * counterparts that take source lists, plan lists or an upload mode, while the matcher's versions
 * take no such arguments. The readers, the matcher and the writer each declare their own Cancel.
 */
namespace Ellavan.DataClassification.Interfaces
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Pages are addressed by a starting row number and a row count. The results come back as a
    /// HashSet, so items that are equal under the element type's equality collapse into one.
    /// </summary>
    public interface IStateInTimeDataReader : IDisposable
    {
        void Open();
        HashSet<SitDataObject> Read(int startingRowNumber, int rowCountPerPage);
    }

    /// <summary>
    /// The values are set explicitly to 1 and 2, so no member has the value 0 and
    /// default(UpdateObjectsCountAction) is not a named action.
    /// </summary>
    public enum UpdateObjectsCountAction
    {
        ToUpdate = 1,
        ToDelete = 2
    }

    /// <summary>
    /// Status is typed as the accessor interface, which adds IsDataMatched to the least and
    /// greatest scan bounds.
    /// </summary>
    public interface IStateInTimeDataMatcher : IDisposable
    {
        void Upload();
        void IncrementalUpload(LastScanStatus lastScanStatus);
        void Cancel();
        IDiscoveryScanInfoAccessor Status { get; }

        /// <summary>
        /// Determines whether there are any deleted data sources within 
        /// classification repository.
        /// </summary>
        bool HasDeletedSources();

        bool HasNewClassifiedDataObjects(LastScanStatus lastStatus);
        bool HasDeletedDataObjects();
        /// <summary>
        /// Returns an upload mode rather than a bool, so callers can tell NoNeedUpdate apart from
        /// the three kinds of update.
        /// </summary>
        DataDiscoveryUploadMode HasNewMonitoringPlans();
        void UploadSitData();

        int ReadDatabaseVersion();

        void UpdateMonitoringPlans();
    }

    public interface IDataClassificationDatabaseCreator : IDisposable
    {
        void Create();
    }

    /// <summary>
    /// The class constraint lets TryRead give null through its out parameter. ReadTemplate takes no
    /// folder path, unlike the other three members.
    /// </summary>
    public interface IDataClassificationSettingsReader<TConfigurationType>
        where TConfigurationType : class
    {
        bool TryRead(out TConfigurationType configuration, string folderPath);

        TConfigurationType Read(string folderPath);

        bool Exists(string folderPath);

        TConfigurationType ReadTemplate();
    }

    /// <summary>
    /// The 'in' modifier makes this contravariant: a writer for a base configuration type can be
    /// used where a writer for a derived type is expected.
    /// </summary>
    public interface IDataClassificationSettingsWriter<in TConfigurationType>
        where TConfigurationType : class
    {
        void Write(string folderPath, TConfigurationType configuration);
    }

    public interface IDataClassificationExceptionHandler
    {
        ExceptionResponse Handle(Exception exc);
    }

    /// <summary>
    /// Unhandled is declared first, so it has the value 0 and is the default response.
    /// </summary>
    public enum ExceptionResponse
    {
        Unhandled,
        SqlPageReaderTimeout,
    }

    /// <summary>
    /// Objects can be read two ways, either by a row range filtered by supported sources or by a
    /// list of id pages. Every set-returning read yields a HashSet.
    /// </summary>
    public interface IDataClassificationDataReader : IDisposable
    {
        void Open();
        IEnumerable<DataClassificationClass> ReadClasses();
        HashSet<DataClassificationObject> Read(int startingRowNumber, int rowCountPerPage, IEnumerable<DataClassificationObject> supportedSources);
        HashSet<DataClassificationObject> Read(IEnumerable<int> idPages);
        IEnumerable<int> ReadClassifications(DataClassificationObject dcObject);
        /// <summary>
        /// This overload takes a whole set and returns nothing, while the single-object overload
        /// above returns a sequence of ints.
        /// </summary>
        void ReadClassifications(HashSet<DataClassificationObject> dcObjects);
        IEnumerable<DataClassificationObject> ReadMissingClassificationsCache();
        IEnumerable<DataClassificationObject> ReadMissingClassificationsCache(HashSet<DataClassificationPathCache> cacheObjects);
        HashSet<DataClassificationObject> ReadSources();

        /// <summary>
        /// Determines whether there are any new classification objects scanned 
        /// after classify datetime.
        /// </summary>
        bool HasNewClassifiedDataObjects(
            DateTime classifyDateTime, 
            IEnumerable<DataClassificationObject> supportedSources);

        HashSet<DataClassificationObject> ReadNewDataObjects(
            int startingRowNumber,
            int rowCountPerPage,
            DateTime classifyDateTime, 
            IEnumerable<DataClassificationObject> supportedSources);

        HashSet<DataClassificationObject> ReadDeletedDataObjects(
            int startingRowNumber,
            int rowCountPerPage,
            IEnumerable<DataClassificationObject> supportedSources);

        bool HasDeletedDataObjects(IEnumerable<DataClassificationObject> supportedSources);
        /// <summary>
        /// The minimum and maximum index are both filtered by the same supported-sources sequence
        /// that the paged reads take.
        /// </summary>
        int ReadMinDataObjectIndex(IEnumerable<DataClassificationObject> supportedSources);
        int ReadMaxDataObjectIndex(IEnumerable<DataClassificationObject> supportedSources);

        void Cancel();
    }

    /// <summary>
    /// Rows can be inserted, updated or marked for deletion. BeginBulkCopy and EndBulkCopy are
    /// declared as a pair.
    /// </summary>
    public interface IDataClassificationWriter : IDisposable
    {
        void Open();
        void Insert(IEnumerable<DataClassificationClass> dcClasses);
        void InsertBatch(IEnumerable<DataClassificationObject> dataObjects);
        void InsertClassificationsOfNestedObjects(IEnumerable<DataClassificationObject> dataObjects);
        void InsertClassificationsOfNestedObjects(
            IEnumerable<DataClassificationObject> dataObjects, HashSet<DataClassificationPathCache> newDataObjects);

        void InsertFilters(IEnumerable<DataClassificationObject> dataSources);
        void InsertObjectsCountByClasses();
        void InsertProperties();
        void BeginBulkCopy();
        void EndBulkCopy();
        void DeleteHiddenRecords();
        void Cancel();
        void Update(HashSet<DataClassificationPathCache> dataObjects);
        void UpdateToDelete(HashSet<DataClassificationPathCache> newDataObjects);
        void UpdateNestedCategories(HashSet<DataClassificationPathCache> newDataObjects);
        /// <summary>
        /// Takes which count action to apply together with a batch size in rows.
        /// </summary>
        void UpdateObjectsCountByClasses(UpdateObjectsCountAction action, int rowsPerBatch);
        void Update(IEnumerable<DataClassificationClass> dcClasses);
        bool HasDeletedSources(IEnumerable<DataClassificationObject> dataSources);
        void Insert(IEnumerable<MonitoringPlan> monitoringPlans);
        void Update(IEnumerable<MonitoringPlan> monitoringPlans);

        /// <summary>
        /// Takes the plans to compare, whereas the matcher's HasNewMonitoringPlans takes none. Both
        /// versions return the same mode enum.
        /// </summary>
        DataDiscoveryUploadMode HasNewMonitoringPlans(IEnumerable<MonitoringPlan> monitoringPlans);

        /// <summary>
        /// Takes the mode that HasNewMonitoringPlans returns, so one method can serve every upload
        /// kind.
        /// </summary>
        void UploadSitData(DataDiscoveryUploadMode dataDiscoveryUpload);

        void ShrinkDatabase();

        int ReadDatabaseVersion();
    }

    public interface IRecordNamesMappingSettingsReader
    {
        bool TryReadRecordNamesMappingSettings(out RecordNamesMapping value);
    }

    public interface IDataClassificationPathsCache : IDisposable
    {
        void Update(HashSet<DataClassificationObject> dataObjects);

        HashSet<DataClassificationPathCache> Paths { get; }
    }

    public interface IDiscoveryScanInfo
    {
        DiscoveryScanInfo LeastClassifiedDataObject { get; }

        DiscoveryScanInfo GreatestClassifiedDataObject { get; }
    }

    public interface IDiscoveryScanInfoAccessor : IDiscoveryScanInfo
    {
        bool IsDataMatched();
    }

    /// <summary>
    /// Exposes the same least and greatest bounds as the accessor, and moves them forward one
    /// object at a time.
    /// </summary>
    public interface IDiscoveryScanWriter : IDiscoveryScanInfo, IDisposable
    {
        void UpdateDiscoveryScan(DataClassificationObject dcObject);
    }

    public interface IDataDiscoveryDataSourceSupportedProperties
    {
        bool HasIncrementalUpdate { get; }

        bool HasSitUpload { get; }
    }

    public interface IDataClassificationStatusReader
    {
        DataClassificationStatus Read(string folderPath);
    }

    public interface IDataClassificationStatusWriter
    {
        void Write(string folderPath, DataClassificationStatus configuration);
    }

    /// <summary>
    /// NoNeedUpdate is declared first, so it has the value 0 and is the default mode.
    /// </summary>
    public enum DataDiscoveryUploadMode
    {
        NoNeedUpdate,
        ForceCompleteUpdate,
        IncrementalUpdate,
        MonitoringPlanUpdate
    }

    public interface IPageBatchCache
    {
        void Cache(int dcObjectPageBatch, IEnumerable<int> dcObjectIds);
    }

    /// <summary>
    /// PageBatch has a public setter, and it can also be changed through Recalculate and Reset.
    /// HasMinimumPageBatch reports on its current value.
    /// </summary>
    public interface IDataClassificationPageBatchReader
    {
        int PageBatch { get; set; }

        void Recalculate();

        void Reset();

        bool HasMinimumPageBatch();
    }

    public interface IMemoryManagement
    {
        void Reclaim();
    }

    public interface IDataClassificationEventsObserver : IDisposable
    {
        void Start();
        /// <summary>
        /// The flag lets a caller choose whether stopping is immediate.
        /// </summary>
        void Stop(bool immediately);

        void Restart();
        void UploadSitData();
        void UpdateMonitoringPlans();
    }
}
