/*
 * Builds and caches one DataClassificationServices bag per supported data source: file servers,
 * SharePoint and SharePoint Online, plus a variant of each that reads data through an API data
 * reader. GetCachedDataSources returns the cached list. On the first call it runs
 * GetResolvedBinding, which invokes the six factory methods from GetDataSourceBindings in order
 * and keeps the bags of those that do not throw. Each factory wires the same pipeline: a log
 * writer and core settings file reader, then a configuration read once through
 * DataDiscoveryConfigurationReader. From that configuration come SQL writers and readers, a
 * state-in-time matcher, an events observer and a settings events observer, and the pieces are
 * registered on the bag through its setters. The only state is the cached list, which is kept once
 * set, even when it is empty.
 */
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DDC.API;
using Ellavan.DDC.FileServersConfiguration;
using Ellavan.DDC.FileServersConfigurationApi;
using Ellavan.DDC.FileServersCore;
using Ellavan.DDC.FileServersCoreApi;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Common;
using Ellavan.DataClassification.Configuration;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.SharePointConfiguration;
using Ellavan.DDC.SharePointConfigurationApi;
using Ellavan.DDC.SharePointCore;
using Ellavan.DDC.SharePointCoreApi;
using Ellavan.DDC.SharePointCoreCommon;
using Ellavan.DDC.SharePointOnlineApiCore;
using Ellavan.DDC.SharePointOnlineConfiguration;
using Ellavan.DDC.SharePointOnlineConfigurationApi;
using Ellavan.DDC.SharePointOnlineCore;

/// <summary>
/// Holds the per-source service bags. Each DataSourceProvider instance has its own cache field, so
/// each instance builds its own set of bags on first request.
/// </summary>
internal sealed class DataSourceProvider
{
    /// <summary>
    /// Null until GetResolvedBinding first runs. Afterwards it holds the list built there,
    /// including an empty list when every factory threw, and nothing in the class clears it.
    /// </summary>
    private IEnumerable<DataClassificationServices> _dataSourceBinding;

    /// <summary>
    /// After the first call, callers get the same list object every time. The six factories run
    /// once per provider instance, so configuration and API settings read during construction are
    /// not read again through this method.
    /// </summary>
    public IEnumerable<DataClassificationServices> GetCachedDataSources()
    {
        var resolvedDependency = GetDataSourceBinding();
        // Only null triggers a build. An empty list is a valid cached value, so if all six sources
        // failed the first time, later calls return that empty list rather than retrying.
        if (resolvedDependency == null)
        {
            // GetResolvedBinding stores its result through SetDataSourceBinding, so the next call
            // takes the cached branch and never reaches this line.
            resolvedDependency = GetResolvedBinding();
        }
        return resolvedDependency;
    }

    /// <summary>
    /// Plain accessor over the cache field; it returns null before the first resolve.
    /// </summary>
    private IEnumerable<DataClassificationServices> GetDataSourceBinding()
    {
        return _dataSourceBinding;
    }

    /// <summary>
    /// Only GetResolvedBinding calls this, once per build, with the freshly collected list.
    /// </summary>
    private void SetDataSourceBinding(IEnumerable<DataClassificationServices> dataSourceBinding)
    {
        _dataSourceBinding = dataSourceBinding;
    }

    /// <summary>
    /// Invokes every factory delegate in the order GetDataSourceBindings returns them and collects
    /// the bags that build without throwing. Example: if CreateSharePointOnlineResolver throws
    /// while reading its configuration, the result holds five bags in this order: file servers,
    /// SharePoint, file servers API, SharePoint API, SharePoint Online API.
    /// </summary>
    private IEnumerable<DataClassificationServices> GetResolvedBinding()
    {
        var bindings = new List<DataClassificationServices>();
        // Failures go to an EventLogger wrapped around a NullLogWriter created here, not to any
        // source's own log writer. A factory that throws never returns its writer, so none is
        // available at this point.
        ILogWriter log = new NullLogWriter();
        var logger = new EventLogger(log);
        // The delegates run here, not when the list is created. Each source's whole construction,
        // including its configuration read and, for the API sources, its API settings read,
        // therefore happens inside the try block below.
        foreach (var createFileServerResolver in GetDataSourceBindings())
        {
            try
            {
                // The bag is added only after the factory returns, so a source contributes either
                // one complete bag or nothing at all.
                bindings.Add(createFileServerResolver());
            }
            catch (Exception e)
            {
                // Only the exception message is logged. The exception type and stack trace are
                // dropped, and the loop moves on to the next source.
                logger.LogFailedCreateDataSource(e.Message);
            }
        }
        // The list is cached whether some, all or none of the sources failed; see
        // GetCachedDataSources for why an empty result is never rebuilt.
        SetDataSourceBinding(bindings);
        return bindings;
    }

    /// <summary>
    /// Fixes the build order: the three direct sources first, then their three API-based
    /// counterparts. The method group conversions only create delegates, and nothing is constructed
    /// until GetResolvedBinding invokes them.
    /// </summary>
    private IEnumerable<Func<DataClassificationServices>> GetDataSourceBindings()
    {
        return new List<Func<DataClassificationServices>>
        {
            CreateFileServerResolver,
            CreateSharePointResolver,
            CreateSharePointOnlineResolver,
            CreateFileServersApiDataSourceResolver,
            CreateSharePointApiDataSourceResolver,
            CreateSharePointOnlineApiDataSourceResolver
        };
    }
    /// <summary>
    /// Builds the file-server bag. The log writer, settings file reader, data source type and plan
    /// item filters come first because most later objects take them. The configuration is read once
    /// and then shared by the database creator, SQL writer and reader, page batch reader, matcher,
    /// memory management, version validators and both observers. Record name mappings come from a
    /// RecordNamesMappingSettingsReader, whereas the SharePoint factories pass an
    /// EmptyRecordNamesMappingSettingsReader.
    /// </summary>
    private static DataClassificationServices CreateFileServerResolver()
    {
        // Writes under ProductDataPathAccessor.ProductLogsPath at the default rich trace level.
        // The same writer instance is handed to every component below and registered on the bag
        // with SetLogWriter.
        var log = new FileServersLogWriter(ProductDataPathAccessor.ProductLogsPath, LogWriterBase.DefaultRichTraceLevel);
        // Event-level logger over the same writer; it becomes the inner logger of the
        // SmartEventLogger further down.
        var logger = new EventLogger(log);
        var fileReader = new FileServersDataDiscoveryCoreSettingsFileReader(new RecordNamesMappingSettingsReader(log), log);
        // Passed to the settings reader, the SQL writer, CreateSitStatusReader and the
        // subscription, so all of them are bound to the same source type.
        var dataSourceType = FileServersSupportedDataSources.Type;
        // Plan item type filter passed to the settings reader, the SQL writer and the settings
        // events observer, and registered on the bag.
        var monitoringPlanItemFilters = new FileServersDdcSupportedMonitoringPlanItemTypes();

        // This reader feeds the configuration reader. The notification managers, every version
        // validator and the settings observer read the same core settings file through fileReader.
        var reader = new DataClassificationSettingsReader(fileReader, dataSourceType, monitoringPlanItemFilters, log);

        // One instance fills two roles: it is registered as both the SIT session status reader and
        // writer, and it is passed in both positions to CreateSitStatusReader.
        var settingsReader = new FileServersSitSessionCacheDataReader(log);
        // Likewise registered as both status reader and status writer, and passed in both
        // positions to the events observer.
        var statusReader = new FileServersDataClassificationStatusReader(log);

        // Shared by the record convertor, the objects count writer, the SQL writer and reader and
        // the matcher, so all of them address the same table names.
        var tableNameAccessor = new FileServersDataDiscoveryTableNamesAccessor();
        var comparerFactory = new FileServersMonitoringPlanItemEqualityComparerFactory();
        var queryBuilder = new FileServersDcObjectTypesQueryBuilder();
        var dataDiscoveryDataSourceSupportedProperties = new FileServersDataSourceSupportedProperties();
        // Converts records using the same table names accessor and query builder that the SQL
        // reader receives.
        var dataRecordConvertor = new FileServersDataRecordConvertor(tableNameAccessor, queryBuilder);
        // One instance serves as both version reader and version writer in each
        // CreateVersionValidator call and on the bag.
        var dataClassificationCacheVersionReader = new FileServersDataDiscoveryCacheVersionFileReader(log);
        // Wraps the settings reader. ReadConfiguration is called on it once below, and the same
        // instance is given to the settings events observer and registered on the bag.
        var dataConfigurationReader = new DataDiscoveryConfigurationReader(reader);

        var folderClassifications = new FileServersDataFolderClassificationsReader(log);
        var objectsCountByClassesDataWriter = new FileServersObjectsCountByClassesDataWriter(tableNameAccessor);
        // Despite the variable name, this is a SmartEventLogger: the event logger plus a
        // notification manager built on two separate FileServerNotificationsReader instances. The
        // throttling manager below uses a single reader in both positions instead.
        var smartNotificationManager = new SmartEventLogger(logger, new SmartNotificationManager(fileReader, new FileServerNotificationsReader(log), new FileServerNotificationsReader(log)));
        var throttlingNotificationsReader = new ThrottlingNotificationsReader(log);
        // Throttling logger layered over the SmartEventLogger with its own notification manager;
        // the events observer is the only component that receives it.
        var throttlingLogger = new ThrottlingCommonEventLogger(smartNotificationManager, new SmartNotificationManager(fileReader, throttlingNotificationsReader, throttlingNotificationsReader));

        var folderPathSplitter = new FileServersFolderPathSplitter();
        var objectsCountByClasses = new FileServersObjectsCountByClasses();
        var discoveryScanWriter = new DataClassificationPropertiesWriter();

        // The configuration is read once, here, and every object built after this line holds the
        // result. Nothing above this line takes the configuration, which is why it can all be
        // built first. If this read throws, GetResolvedBinding drops the whole file-server bag.
        var configuration = dataConfigurationReader.ReadConfiguration();
        // The SQL writer gets its own DataClassificationDatabaseCreator built from the same
        // configuration. It shares objectsCountByClasses and discoveryScanWriter with the matcher
        // and the bag, so counts and scan properties pass through one instance each.
        var fileServersDataClassificationSqlDataWriter = new FileServersDataClassificationSqlDataWriter(
            configuration, new DataClassificationDatabaseCreator(configuration), objectsCountByClasses, discoveryScanWriter, tableNameAccessor, dataSourceType,
            monitoringPlanItemFilters, queryBuilder, folderPathSplitter,
            objectsCountByClassesDataWriter, log);
        // The reader side uses the same table names, query builder and record convertor as the
        // writer side, plus the shared folder classifications reader and a
        // DataObjectsSqlDataRecordFields created here.
        var fileServersDataClassificationSqlDataReader = new DataClassificationSqlDataReader(configuration, tableNameAccessor, queryBuilder, dataRecordConvertor, folderClassifications, log, new DataObjectsSqlDataRecordFields());
        // Builds the version validators, worker controllers, memory management and SIT status
        // reader for this source. It is created per source with that source's log writer.
        var factory = new DataMatcherFactory(log);
        // This validator goes only into the events observer's worker controller. The observer's
        // own validator and the settings observer's worker controller each get a separate instance
        // built from the same arguments, so three validators exist per source.
        var versionValidator = factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader);
        // The writer and reader wrappers are passed to the matcher and registered on the bag, so
        // the matcher and bag callers go through the same instances.
        var dataClassificationDataWriter = new DataClassificationDataWriter(fileServersDataClassificationSqlDataWriter, configuration);
        var dataClassificationDataReader = new DataClassificationDataReader(fileServersDataClassificationSqlDataReader, configuration);
        var dataObjectsRequirementsDescriptor = new DataObjectsRequirementsDescriptor();
        // The matcher combines the data reader and writer, the shared objects count and scan
        // writer, a page batch reader built from the configuration, the comparer factory, the
        // supported properties and the requirements descriptor.
        var sitDataMatcher = new FileServersStateInTimeDataMatcher(configuration, dataClassificationDataReader, dataClassificationDataWriter, objectsCountByClasses, discoveryScanWriter, tableNameAccessor, new DataClassificationPageBatchReader(configuration), comparerFactory,
            dataDiscoveryDataSourceSupportedProperties, log, dataObjectsRequirementsDescriptor);
        // The events observer receives statusReader twice, a worker controller around
        // versionValidator, memory management and a SIT status reader from the factory, a second
        // version validator and the throttling logger.
        var eventsObserver = new FileServersDataClassificationEventsObserver(configuration, sitDataMatcher, statusReader, statusReader, factory.CreateWorkerController(versionValidator),
            factory.CreateMemoryManagement(configuration),
            factory.CreateSitStatusReader(dataSourceType, settingsReader, settingsReader),
            factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader), dataDiscoveryDataSourceSupportedProperties, log, throttlingLogger);
        // Subscription bound to the file-server data source type; the settings events observer and
        // the bag share this instance.
        var subscription = new FileServersSitStatusSubscription(dataSourceType, log);
        // Wraps the events observer and gets a third version validator inside its own worker
        // controller. It also holds dataConfigurationReader, fileReader, the subscription and the
        // plan item filters.
        var observer = new DataClassificationSettingsEventsObserver(configuration,
                                                           eventsObserver,
                                                           factory.CreateWorkerController(factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader)),
                                                           dataConfigurationReader, fileReader, subscription, monitoringPlanItemFilters, log);
        // Filled only through setters, using the same objects created above, so callers of
        // GetCachedDataSources reach the very instances the observers use.
        var services = new DataClassificationServices();
        services.SetSubscription(subscription);
        services.SetDiscoveryConfigurationReader(dataConfigurationReader);
        services.SetDiscoveryCoreSettingsReader(fileReader);
        services.SetSitSessionStatusReader(settingsReader);
        services.SetSitSessionStatusWriter(settingsReader);
        services.SetStatusReader(statusReader);
        services.SetStatusWriter(statusReader);
        services.SetSupportedPlanItemTypes(monitoringPlanItemFilters);
        services.SetPlanItemComparerFactory(comparerFactory);
        services.SetObjectTypesQueryBuilder(queryBuilder);
        services.SetTableNamesAccessor(tableNameAccessor);
        services.SetDataSourceSupportedProperties(dataDiscoveryDataSourceSupportedProperties);
        services.SetDataRecordConvertor(dataRecordConvertor);
        services.SetFolderClassificationsReader(folderClassifications);
        services.SetObjectsCountByClasses(objectsCountByClasses);
        services.SetObjectsCountDataWriter(objectsCountByClassesDataWriter);
        services.SetVersionReader(dataClassificationCacheVersionReader);
        services.SetVersionWriter(dataClassificationCacheVersionReader);
        // The same writer every component logs to, so the bag's log output matches the pipeline's.
        services.SetLogWriter(log);
        services.SetDataClassificationWriter(dataClassificationDataWriter);
        services.SetDataClassificationReader(dataClassificationDataReader);
        services.SetDiscoveryConfiguration(configuration);
        services.SetDiscoveryScanWriter(discoveryScanWriter);
        services.SetRequirementsDescriptor(dataObjectsRequirementsDescriptor);
        // The two observers are registered last, after every component they hold has been
        // registered.
        services.SetEventsObserver(eventsObserver);
        services.SetSettingsEventsObserver(observer);
        return services;
    }

    /// <summary>
    /// Builds the on-premises SharePoint bag in the same steps as CreateFileServerResolver. It
    /// differs in three ways. Record name mappings come from an
    /// EmptyRecordNamesMappingSettingsReader. One SharePointDataFolderClassificationsReader fills
    /// several roles. A requirements descriptor is built on the SQL reader, so it must follow that
    /// reader.
    /// </summary>
    private static DataClassificationServices CreateSharePointResolver()
    {
        var log = new SharePointLogWriter(ProductDataPathAccessor.ProductLogsPath, LogWriterBase.DefaultRichTraceLevel);
        var logger = new EventLogger(log);
        // Gets an EmptyRecordNamesMappingSettingsReader where the file-server factory reads record
        // name mappings.
        var fileReader = new SharePointDataDiscoveryCoreSettingsFileReader(new EmptyRecordNamesMappingSettingsReader(), log);
        var dataSourceType = SharePointSupportedDataSources.Type;
        var monitoringPlanItemFilters = new SharePointDdcSupportedMonitoringPlanItemTypes();

        // As in the file-server factory, only the configuration reader consumes this settings
        // reader.
        var reader = new DataClassificationSettingsReader(fileReader, dataSourceType, monitoringPlanItemFilters, log);

        var settingsReader = new SharePointSitSessionCacheDataReader(log);
        var statusReader = new SharePointDataClassificationStatusReader(log);

        var comparerFactory = new SharePointMonitoringPlanItemEqualityComparerFactory();
        var queryBuilder = new SharePointDcObjectTypesQueryBuilder();
        var tableNameAccessor = new SharePointDataDiscoveryTableNamesAccessor();
        // folderClassifications is passed to the SQL writer twice (third and last arguments), to
        // the SQL reader, the requirements descriptor and the matcher. It is also registered on
        // the bag both as folder classifications reader and as objects count by classes.
        var folderClassifications = new SharePointDataFolderClassificationsReader(log);
        var dataDiscoveryDataSourceSupportedProperties = new SharePointDataSourceSupportedProperties();
        var dataRecordConvertor = new SharePointDataRecordConvertor(tableNameAccessor, queryBuilder);
        var dataClassificationCacheVersionReader = new SharePointDataDiscoveryCacheVersionFileReader(log);
        var dataConfigurationReader = new DataDiscoveryConfigurationReader(reader);

        // One SharePointNotificationsReader fills both reader positions of the smart notification
        // manager, and the throttling reader below does the same.
        var notificationsReader = new SharePointNotificationsReader(log);
        var smartEventLogger = new SmartEventLogger(logger, new SmartNotificationManager(fileReader, notificationsReader, notificationsReader));
        var throttlingNotificationsReader = new ThrottlingNotificationsReader(log);
        var throttlingLogger = new ThrottlingCommonEventLogger(smartEventLogger, new SmartNotificationManager(fileReader, throttlingNotificationsReader, throttlingNotificationsReader));

        // Single configuration read for this source; a failure here drops the SharePoint bag only,
        // and the remaining factories still run.
        var configuration = dataConfigurationReader.ReadConfiguration();
        // The DataClassificationPropertiesWriter created here, the one in the matcher and the one
        // on the bag are three distinct instances, whereas the file-server factory shares one. The
        // objects count writer is likewise created here and again for the bag.
        var sharePointDataClassificationSqlDataWriter = new SharePointDataClassificationSqlDataWriter(configuration, new DataClassificationDatabaseCreator(configuration), folderClassifications, new DataClassificationPropertiesWriter(), tableNameAccessor, dataSourceType, monitoringPlanItemFilters, queryBuilder, new SharePointObjectsCountByClassesDataWriter(tableNameAccessor), log, folderClassifications);
        var sharePointDataClassificationSqlDataReader = new SharePointDataClassificationSqlDataReader(configuration, tableNameAccessor, queryBuilder, dataRecordConvertor, folderClassifications, log, new SharePointDataObjectsSqlDataRecordFields());
        // Takes the SQL reader and the configuration, so it must be built after both.
        var dataObjectsRequirementsDescriptor = new SharePointDataObjectsRequirementsDescriptor(folderClassifications, sharePointDataClassificationSqlDataReader, configuration, log);
        var factory = new DataMatcherFactory(log);
        var versionValidator = factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader);
        var dataClassificationDataWriter = new DataClassificationDataWriter(sharePointDataClassificationSqlDataWriter, configuration);
        var dataClassificationDataReader = new DataClassificationDataReader(sharePointDataClassificationSqlDataReader, configuration);
        // Besides the DataClassificationDataWriter wrapper, the matcher also receives the raw SQL
        // writer as its last argument.
        var sitDataMatcher = new SharePointStateInTimeDataMatcher(configuration, dataClassificationDataReader, dataClassificationDataWriter, folderClassifications, new DataClassificationPropertiesWriter(), tableNameAccessor, new DataClassificationPageBatchReader(configuration), comparerFactory, dataDiscoveryDataSourceSupportedProperties, log, dataObjectsRequirementsDescriptor, sharePointDataClassificationSqlDataWriter);
        // Same argument shape as the file-server events observer: statusReader twice, two
        // independently built version validators and the throttling logger.
        var eventsObserver = new SharePointDataClassificationEventsObserver(configuration, sitDataMatcher, statusReader, statusReader, factory.CreateWorkerController(versionValidator),
            factory.CreateMemoryManagement(configuration),
            factory.CreateSitStatusReader(dataSourceType, settingsReader, settingsReader),
            factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader),
            dataDiscoveryDataSourceSupportedProperties, log,
            throttlingLogger);
        // Subscription bound to the SharePoint data source type and shared with the settings
        // events observer and the bag.
        var subscription = new SharePointSitStatusSubscription(dataSourceType, log);
        // Uses the generic settings events observer with a third version validator in its worker
        // controller.
        var observer = new DataClassificationSettingsEventsObserver(configuration, 
                                                           eventsObserver,
                                                           factory.CreateWorkerController(factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader)),
                                            dataConfigurationReader, fileReader, subscription, monitoringPlanItemFilters, log);
        var services = new DataClassificationServices();
        services.SetSubscription(subscription);
        services.SetDiscoveryConfigurationReader(dataConfigurationReader);
        services.SetDiscoveryCoreSettingsReader(fileReader);
        services.SetSitSessionStatusReader(settingsReader);
        services.SetSitSessionStatusWriter(settingsReader);
        services.SetStatusReader(statusReader);
        services.SetStatusWriter(statusReader);
        services.SetSupportedPlanItemTypes(monitoringPlanItemFilters);
        services.SetPlanItemComparerFactory(comparerFactory);
        services.SetObjectTypesQueryBuilder(queryBuilder);
        services.SetTableNamesAccessor(tableNameAccessor);
        services.SetDataSourceSupportedProperties(dataDiscoveryDataSourceSupportedProperties);
        services.SetDataRecordConvertor(dataRecordConvertor);
        services.SetFolderClassificationsReader(folderClassifications);
        // Registers folderClassifications in the objects count slot, whereas the file-server bag
        // uses a dedicated FileServersObjectsCountByClasses there.
        services.SetObjectsCountByClasses(folderClassifications);
        // A new objects count writer, separate from the one inside the SQL writer.
        services.SetObjectsCountDataWriter(new SharePointObjectsCountByClassesDataWriter(tableNameAccessor));
        services.SetVersionReader(dataClassificationCacheVersionReader);
        services.SetVersionWriter(dataClassificationCacheVersionReader);
        services.SetLogWriter(log);
        services.SetDataClassificationWriter(dataClassificationDataWriter);
        services.SetDataClassificationReader(dataClassificationDataReader);
        services.SetDiscoveryConfiguration(configuration);
        // A fresh properties writer, separate from those held by the SQL writer and the matcher.
        services.SetDiscoveryScanWriter(new DataClassificationPropertiesWriter());
        services.SetRequirementsDescriptor(dataObjectsRequirementsDescriptor);
        services.SetEventsObserver(eventsObserver);
        services.SetSettingsEventsObserver(observer);
        return services;
    }

    /// <summary>
    /// Builds the SharePoint Online bag with the same wiring as CreateSharePointResolver. The log
    /// writer, settings file reader, source type, plan item filters, session and status readers,
    /// comparer factory, table names, version file reader, notifications reader, SQL writer,
    /// matcher and events observer are Online types. The remaining components reuse the on-premises
    /// SharePoint types.
    /// </summary>
    private static DataClassificationServices CreateSharePointOnlineResolver()
    {
        var log = new SharePointOnlineLogWriter(ProductDataPathAccessor.ProductLogsPath, LogWriterBase.DefaultRichTraceLevel);
        var logger = new EventLogger(log);
        // Uses the same empty record names mapping reader as on-premises SharePoint.
        var fileReader = new SharePointOnlineDataDiscoveryCoreSettingsFileReader(new EmptyRecordNamesMappingSettingsReader(), log);
        var dataSourceType = SharePointOnlineSupportedDataSources.Type;
        var monitoringPlanItemFilters = new SharePointOnlineDdcSupportedMonitoringPlanItemTypes();

        var reader = new DataClassificationSettingsReader(fileReader, dataSourceType, monitoringPlanItemFilters, log);

        var settingsReader = new SharePointOnlineSitSessionCacheDataReader(log);
        var statusReader = new SharePointOnlineDataClassificationStatusReader(log);

        var comparerFactory = new SharePointOnlineMonitoringPlanItemEqualityComparerFactory();
        // The query builder, folder classifications reader, supported properties and record
        // convertor below are the on-premises SharePoint types, combined with the Online table
        // names accessor.
        var queryBuilder = new SharePointDcObjectTypesQueryBuilder();
        var tableNameAccessor = new SharePointOnlineDataDiscoveryTableNamesAccessor();
        var folderClassifications = new SharePointDataFolderClassificationsReader(log);
        var dataDiscoveryDataSourceSupportedProperties = new SharePointDataSourceSupportedProperties();
        var dataRecordConvertor = new SharePointDataRecordConvertor(tableNameAccessor, queryBuilder);
        var dataClassificationCacheVersionReader = new SharePointOnlineDataDiscoveryCacheVersionFileReader(log);
        var dataConfigurationReader = new DataDiscoveryConfigurationReader(reader);

        var notificationsReader = new SharePointOnlineNotificationsReader(log);
        var smartEventLogger = new SmartEventLogger(logger, new SmartNotificationManager(fileReader, notificationsReader, notificationsReader));
        var throttlingNotificationsReader = new ThrottlingNotificationsReader(log);
        var throttlingLogger = new ThrottlingCommonEventLogger(smartEventLogger, new SmartNotificationManager(fileReader, throttlingNotificationsReader, throttlingNotificationsReader));

        // Configuration read once; every component built after it holds this result.
        var configuration = dataConfigurationReader.ReadConfiguration();
        // The Online SQL writer takes one argument fewer than the on-premises one:
        // folderClassifications is not repeated at the end.
        var sharePointDataClassificationSqlDataWriter = new SharePointOnlineDataClassificationSqlDataWriter(configuration, new DataClassificationDatabaseCreator(configuration), folderClassifications, new DataClassificationPropertiesWriter(), tableNameAccessor, dataSourceType, monitoringPlanItemFilters, queryBuilder, new SharePointObjectsCountByClassesDataWriter(tableNameAccessor), log);
        // Reuses SharePointDataClassificationSqlDataReader and
        // SharePointDataObjectsSqlDataRecordFields with the Online table names accessor.
        var sharePointDataClassificationSqlDataReader = new SharePointDataClassificationSqlDataReader(configuration, tableNameAccessor, queryBuilder, dataRecordConvertor, folderClassifications, log, new SharePointDataObjectsSqlDataRecordFields());
        var dataObjectsRequirementsDescriptor = new SharePointDataObjectsRequirementsDescriptor(folderClassifications, sharePointDataClassificationSqlDataReader, configuration, log);
        var factory = new DataMatcherFactory(log);
        var versionValidator = factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader);
        var dataClassificationDataWriter = new DataClassificationDataWriter(sharePointDataClassificationSqlDataWriter, configuration);
        var dataClassificationDataReader = new DataClassificationDataReader(sharePointDataClassificationSqlDataReader, configuration);
        // The Online matcher takes the same arguments as the on-premises SharePoint matcher,
        // including the raw SQL writer last.
        var sitDataMatcher = new SharePointOnlineStateInTimeDataMatcher(configuration, dataClassificationDataReader, dataClassificationDataWriter, folderClassifications, new DataClassificationPropertiesWriter(), tableNameAccessor, new DataClassificationPageBatchReader(configuration), comparerFactory, dataDiscoveryDataSourceSupportedProperties, log, dataObjectsRequirementsDescriptor, sharePointDataClassificationSqlDataWriter);
        var eventsObserver = new SharePointOnlineDataClassificationEventsObserver(configuration, sitDataMatcher, statusReader, statusReader, factory.CreateWorkerController(versionValidator),
            factory.CreateMemoryManagement(configuration),
            factory.CreateSitStatusReader(dataSourceType, settingsReader, settingsReader),
            factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader),
            dataDiscoveryDataSourceSupportedProperties, log,
            throttlingLogger);
        // Reuses SharePointSitStatusSubscription; only the Online data source type distinguishes
        // it.
        var subscription = new SharePointSitStatusSubscription(dataSourceType, log);
        var observer = new DataClassificationSettingsEventsObserver(configuration,
                                                           eventsObserver,
                                                           factory.CreateWorkerController(factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader)),
                                                           dataConfigurationReader, fileReader, subscription, monitoringPlanItemFilters, log);
        var services = new DataClassificationServices();
        services.SetSubscription(subscription);
        services.SetDiscoveryConfigurationReader(dataConfigurationReader);
        services.SetDiscoveryCoreSettingsReader(fileReader);
        services.SetSitSessionStatusReader(settingsReader);
        services.SetSitSessionStatusWriter(settingsReader);
        services.SetStatusReader(statusReader);
        services.SetStatusWriter(statusReader);
        services.SetSupportedPlanItemTypes(monitoringPlanItemFilters);
        services.SetPlanItemComparerFactory(comparerFactory);
        services.SetObjectTypesQueryBuilder(queryBuilder);
        services.SetTableNamesAccessor(tableNameAccessor);
        services.SetDataSourceSupportedProperties(dataDiscoveryDataSourceSupportedProperties);
        services.SetDataRecordConvertor(dataRecordConvertor);
        services.SetFolderClassificationsReader(folderClassifications);
        // As on-premises, folderClassifications fills the objects count slot.
        services.SetObjectsCountByClasses(folderClassifications);
        services.SetObjectsCountDataWriter(new SharePointObjectsCountByClassesDataWriter(tableNameAccessor));
        services.SetVersionReader(dataClassificationCacheVersionReader);
        services.SetVersionWriter(dataClassificationCacheVersionReader);
        services.SetLogWriter(log);
        services.SetDataClassificationWriter(dataClassificationDataWriter);
        services.SetDataClassificationReader(dataClassificationDataReader);
        services.SetDiscoveryConfiguration(configuration);
        services.SetDiscoveryScanWriter(new DataClassificationPropertiesWriter());
        services.SetRequirementsDescriptor(dataObjectsRequirementsDescriptor);
        services.SetEventsObserver(eventsObserver);
        services.SetSettingsEventsObserver(observer);
        return services;
    }

    /// <summary>
    /// Builds the API-based file-server bag. Unlike CreateFileServerResolver, data is read through
    /// an API data reader configured by settings read during construction. No SQL reader, record
    /// convertor or DataClassificationDataReader is built, and the bag gets neither a data record
    /// convertor nor a data classification reader. The settings events observer is the
    /// FileServersApi-specific type.
    /// </summary>
    private static DataClassificationServices CreateFileServersApiDataSourceResolver()
    {
        var log = new FileServersApiLogWriter(ProductDataPathAccessor.ProductLogsPath, LogWriterBase.DefaultRichTraceLevel);
        var logger = new EventLogger(log);
        // Still reads record name mappings through RecordNamesMappingSettingsReader, as the
        // non-API file-server factory does.
        var fileReader = new FileServersApiDataDiscoveryCoreSettingsFileReader(
            new RecordNamesMappingSettingsReader(log), log);
        // Same data source type as CreateFileServerResolver, so the settings reader, SQL writer,
        // SIT status reader and subscription of both bags carry the same type value.
        var dataSourceType = FileServersSupportedDataSources.Type;
        var monitoringPlanItemFilters = new FileServersDdcSupportedMonitoringPlanItemTypes();
        var settingsReader = new FileServersApiSitSessionCacheDataReader(log);
        var statusReader = new FileServersApiDataClassificationStatusReader(log);
        var comparerFactory = new FileServersMonitoringPlanItemEqualityComparerFactory();
        var dataClassificationCacheVersionReader = new FileServersApiDataDiscoveryCacheVersionFileReader(log);



        // None of the lines before ReadConfiguration takes the configuration, so their relative
        // order can change without effect.
        var reader = new DataClassificationSettingsReader(fileReader, dataSourceType, monitoringPlanItemFilters, log);
        var queryBuilder = new FileServersDcObjectTypesQueryBuilder();
        var tableNameAccessor = new FileServersDataDiscoveryTableNamesAccessor();
        var dataDiscoveryDataSourceSupportedProperties = new FileServersDataSourceSupportedProperties();
        var dataConfigurationReader = new DataDiscoveryConfigurationReader(reader);
        
        var folderClassifications = new FileServersDataFolderClassificationsReader(log);
        var objectsCountByClassesDataWriter = new FileServersObjectsCountByClassesDataWriter(tableNameAccessor);
        // As in the non-API file-server factory, two separate API notifications reader instances
        // fill the smart manager's reader positions.
        var smartNotificationManager = new SmartEventLogger(logger, new SmartNotificationManager(fileReader, new FileServerApiNotificationsReader(log), new FileServerApiNotificationsReader(log)));
        var throttlingNotificationsReader = new ThrottlingNotificationsReader(log);
        var throttlingLogger = new ThrottlingCommonEventLogger(smartNotificationManager, new SmartNotificationManager(fileReader, throttlingNotificationsReader, throttlingNotificationsReader));

        var folderPathSplitter = new FileServersFolderPathSplitter();
        var objectsCountByClasses = new FileServersObjectsCountByClasses();
        var discoveryScanWriter = new DataClassificationPropertiesWriter();

        // Configuration read once; the SQL writer, data reader, matcher, observers and page batch
        // reader all hold this result.
        var configuration = dataConfigurationReader.ReadConfiguration();
        // Same writer type and arguments as the non-API file-server factory, sharing
        // objectsCountByClasses and discoveryScanWriter with the matcher and the bag.
        var fileServersDataClassificationSqlDataWriter = new FileServersDataClassificationSqlDataWriter(
            configuration, new DataClassificationDatabaseCreator(configuration), objectsCountByClasses, discoveryScanWriter, tableNameAccessor, dataSourceType,
            monitoringPlanItemFilters, queryBuilder, folderPathSplitter,
            objectsCountByClassesDataWriter, log);

        var factory = new DataMatcherFactory(log);
        var versionValidator = factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader);
        var dataClassificationDataWriter = new DataClassificationDataWriter(fileServersDataClassificationSqlDataWriter, configuration);
        // Passed to the matcher and registered on the bag.
        var dataObjectsRequirementsDescriptor = new DataObjectsRequirementsDescriptor();
        // Read is called once, here, before the data reader exists. If it throws,
        // GetResolvedBinding drops this bag.
        var apiSettings = new FileServersApiDataClassificationApiSettingsReader(log).Read();
        // One API status reader instance goes to the data reader and, twice, to the matcher.
        var dataClassificationApiStatusReader = new FileServersApiDataClassificationApiStatusReader(log);
        // Reads classification data using the configuration, table names, query builder and the
        // API settings and status reader from just above.
        var dataReader = new FileServersApiDataClassificationApiDataReader(
            configuration,
            tableNameAccessor,
            queryBuilder,
            log,
            apiSettings,
            dataClassificationApiStatusReader);
        // The matcher takes the data writer but no DataClassificationDataReader; its reads come
        // from dataReader. It also receives the API status reader in two positions and
        // folderClassifications last.
        var sitDataMatcher = new FileServersApiSitDataMatcher(configuration, dataClassificationDataWriter, objectsCountByClasses, discoveryScanWriter, tableNameAccessor, new DataClassificationPageBatchReader(configuration), comparerFactory,
            dataDiscoveryDataSourceSupportedProperties, log, dataObjectsRequirementsDescriptor, dataReader, dataClassificationApiStatusReader, dataClassificationApiStatusReader, folderClassifications);
        // Same argument shape as the other events observers: statusReader twice, two separately
        // built version validators and the throttling logger.
        var eventsObserver = new FileServersApiDataClassificationEventsObserver(
            configuration,
            sitDataMatcher,
            statusReader,
            statusReader,
            factory.CreateWorkerController(versionValidator),
            factory.CreateMemoryManagement(configuration),
            factory.CreateSitStatusReader(dataSourceType, settingsReader, settingsReader), 
            factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader),
            dataDiscoveryDataSourceSupportedProperties, log, throttlingLogger);
        // Same subscription type as the non-API file-server factory, bound to the same data source
        // type.
        var subscription = new FileServersSitStatusSubscription(dataSourceType, log);
        // API-specific settings events observer, constructed with the same argument list as the
        // generic DataClassificationSettingsEventsObserver.
        var observer = new FileServersApiDataClassificationSettingsEventsObserver(configuration, 
                                                           eventsObserver,
                                                           factory.CreateWorkerController(factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader)),
                                                           dataConfigurationReader, fileReader, subscription, monitoringPlanItemFilters, log);
        // Registers no data record convertor and no data classification reader, unlike the non-API
        // file-server bag.
        var services = new DataClassificationServices();
        services.SetSubscription(subscription);
        services.SetDiscoveryConfigurationReader(dataConfigurationReader);
        services.SetDiscoveryCoreSettingsReader(fileReader);
        services.SetSitSessionStatusReader(settingsReader);
        services.SetSitSessionStatusWriter(settingsReader);
        services.SetStatusReader(statusReader);
        services.SetStatusWriter(statusReader);
        services.SetSupportedPlanItemTypes(monitoringPlanItemFilters);
        services.SetPlanItemComparerFactory(comparerFactory);
        services.SetObjectTypesQueryBuilder(queryBuilder);
        services.SetTableNamesAccessor(tableNameAccessor);
        services.SetDataSourceSupportedProperties(dataDiscoveryDataSourceSupportedProperties);
        services.SetFolderClassificationsReader(folderClassifications);
        services.SetObjectsCountByClasses(objectsCountByClasses);
        services.SetObjectsCountDataWriter(objectsCountByClassesDataWriter);
        services.SetVersionReader(dataClassificationCacheVersionReader);
        services.SetVersionWriter(dataClassificationCacheVersionReader);
        services.SetLogWriter(log);
        services.SetDataClassificationWriter(dataClassificationDataWriter);
        services.SetDiscoveryConfiguration(configuration);
        services.SetDiscoveryScanWriter(discoveryScanWriter);
        services.SetRequirementsDescriptor(dataObjectsRequirementsDescriptor);
        services.SetEventsObserver(eventsObserver);
        services.SetSettingsEventsObserver(observer);
        return services;
    }

    /// <summary>
    /// Builds the API-based SharePoint bag. It follows the shape of
    /// CreateFileServersApiDataSourceResolver but adds a parent chain: a parents cache over the SQL
    /// writer and folder classifications, and a parent reader over that cache, both given to the
    /// matcher. No requirements descriptor or data classification reader is built. The bag
    /// registers no folder classifications reader, requirements descriptor or data classification
    /// reader.
    /// </summary>
    private static DataClassificationServices CreateSharePointApiDataSourceResolver()
    {
        var log = new SharePointApiLogWriter(ProductDataPathAccessor.ProductLogsPath, LogWriterBase.DefaultRichTraceLevel);
        var logger = new EventLogger(log);
        var fileReader = new SharePointApiDataDiscoveryCoreSettingsFileReader(new EmptyRecordNamesMappingSettingsReader(), log);
        // Has its own SharePointApiSupportedDataSources type, whereas the file-server API factory
        // reuses the file-server type.
        var dataSourceType = SharePointApiSupportedDataSources.Type;
        var monitoringPlanItemFilters = new SharePointApiDdcSupportedMonitoringPlanItemTypes();
        var settingsReader = new SharePointApiSitSessionCacheDataReader(log);
        var statusReader = new SharePointApiDataClassificationStatusReader(log);
        var comparerFactory = new SharePointMonitoringPlanItemEqualityComparerFactory();
        var dataClassificationCacheVersionReader = new SharePointApiDataDiscoveryCacheVersionFileReader(log);

        var reader = new DataClassificationSettingsReader(fileReader, dataSourceType, monitoringPlanItemFilters, log);
        var queryBuilder = new SharePointApiDcObjectTypesQueryBuilder();
        var tableNameAccessor = new SharePointDataDiscoveryTableNamesAccessor();
        // Constructed without a log writer. It is passed to the SQL writer, the parents cache and
        // the matcher, and registered on the bag as objects count by classes.
        var folderClassifications = new SharePointApiDataFolderClassificationsReader();
        var dataDiscoveryDataSourceSupportedProperties = new SharePointDataSourceSupportedProperties();
        var dataRecordConvertor = new SharePointDataRecordConvertor(tableNameAccessor, queryBuilder);
        var dataConfigurationReader = new DataDiscoveryConfigurationReader(reader);

        var notificationsReader = new SharePointApiNotificationsReader(log);
        var smartEventLogger = new SmartEventLogger(logger, new SmartNotificationManager(fileReader, notificationsReader, notificationsReader));
        var throttlingNotificationsReader = new ThrottlingNotificationsReader(log);
        var throttlingLogger = new ThrottlingCommonEventLogger(smartEventLogger, new SmartNotificationManager(fileReader, throttlingNotificationsReader, throttlingNotificationsReader));

        // Configuration read once; everything from the SQL writer onward depends on it.
        var configuration = dataConfigurationReader.ReadConfiguration();
        var sharePointDataClassificationSqlDataWriter = new SharePointApiDataClassificationSqlDataWriter(configuration, new DataClassificationDatabaseCreator(configuration), folderClassifications, new DataClassificationPropertiesWriter(), tableNameAccessor, dataSourceType, monitoringPlanItemFilters, queryBuilder, new SharePointObjectsCountByClassesDataWriter(tableNameAccessor), log);
        // Takes the SQL writer, so it must follow it. The parent reader below is built on this
        // cache.
        var parentCache = new SharePointApiDataClassificationParentsCache(queryBuilder, sharePointDataClassificationSqlDataWriter, folderClassifications, log);
        var factory = new DataMatcherFactory(log);
        var versionValidator = factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader);
        var dataClassificationDataWriter = new DataClassificationDataWriter(sharePointDataClassificationSqlDataWriter, configuration);
        // Read is called once, during construction; an exception here drops this bag in
        // GetResolvedBinding.
        var apiSettings = new SharePointApiDataClassificationApiSettingsReader(log).Read();
        var dataClassificationApiStatusReader = new SharePointApiDataClassificationApiStatusReader(log);
        // The same API data reader type serves SharePoint and SharePoint Online API. It gets the
        // configuration, table names, query builder, log, API settings and status reader.
        var dataReader = new SharePointDataClassificationApiDataReader(
            configuration,
            tableNameAccessor,
            queryBuilder,
            log,
            apiSettings,
            dataClassificationApiStatusReader);
        // Builds on the table names, the SQL writer, the query builder and the parents cache, so
        // all four must exist before this line.
        var parentReader = new SharePointDataClassificationParentReader(tableNameAccessor, sharePointDataClassificationSqlDataWriter, queryBuilder, parentCache, log);
        // The matcher has no data reader wrapper; it reads through dataReader and the parent
        // reader, and also receives the raw SQL writer last.
        var sitDataMatcher = new SharePointApiStateInTimeDataMatcher(configuration, 
            dataClassificationDataWriter, 
            folderClassifications, 
            new DataClassificationPropertiesWriter(), 
            tableNameAccessor, 
            new DataClassificationPageBatchReader(configuration), 
            comparerFactory, 
            dataDiscoveryDataSourceSupportedProperties, 
            log, 
            dataReader, 
            dataClassificationApiStatusReader, 
            dataClassificationApiStatusReader, 
            parentReader, 
            sharePointDataClassificationSqlDataWriter);
        // Same argument shape as the other events observers, with two separately built version
        // validators.
        var eventsObserver = new SharePointApiDataClassificationEventsObserver(configuration, 
                                                                    sitDataMatcher, 
                                                                    statusReader, 
                                                                    statusReader, 
                                                                    factory.CreateWorkerController(versionValidator), 
                                                                    factory.CreateMemoryManagement(configuration), 
                                                                    factory.CreateSitStatusReader(dataSourceType, settingsReader, settingsReader), 
                                                                    factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader), 
                                                                    dataDiscoveryDataSourceSupportedProperties, log,
                                                                    throttlingLogger);
        // Reuses SharePointSitStatusSubscription with the SharePoint API data source type.
        var subscription = new SharePointSitStatusSubscription(dataSourceType, log);
        var observer = new DataClassificationSettingsEventsObserver(configuration, 
                                                           eventsObserver,
                                                           factory.CreateWorkerController(factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader)),
                                            dataConfigurationReader, fileReader, subscription, monitoringPlanItemFilters, log);
        // Registers a data record convertor, unlike the file-server API bag, but no requirements
        // descriptor or data classification reader.
        var services = new DataClassificationServices();
        services.SetSubscription(subscription);
        services.SetDiscoveryConfigurationReader(dataConfigurationReader);
        services.SetDiscoveryCoreSettingsReader(fileReader);
        services.SetSitSessionStatusReader(settingsReader);
        services.SetSitSessionStatusWriter(settingsReader);
        services.SetStatusReader(statusReader);
        services.SetStatusWriter(statusReader);
        services.SetSupportedPlanItemTypes(monitoringPlanItemFilters);
        services.SetPlanItemComparerFactory(comparerFactory);
        services.SetObjectTypesQueryBuilder(queryBuilder);
        services.SetTableNamesAccessor(tableNameAccessor);
        services.SetDataSourceSupportedProperties(dataDiscoveryDataSourceSupportedProperties);
        services.SetDataRecordConvertor(dataRecordConvertor);
        // folderClassifications fills the objects count slot here as well.
        services.SetObjectsCountByClasses(folderClassifications);
        services.SetObjectsCountDataWriter(new SharePointObjectsCountByClassesDataWriter(tableNameAccessor));
        services.SetVersionReader(dataClassificationCacheVersionReader);
        services.SetVersionWriter(dataClassificationCacheVersionReader);
        services.SetLogWriter(log);
        services.SetDataClassificationWriter(dataClassificationDataWriter);
        services.SetDiscoveryConfiguration(configuration);
        services.SetDiscoveryScanWriter(new DataClassificationPropertiesWriter());
        services.SetEventsObserver(eventsObserver);
        services.SetSettingsEventsObserver(observer);
        return services;
    }

    /// <summary>
    /// Builds the SharePoint Online API bag with the same wiring as
    /// CreateSharePointApiDataSourceResolver. The log writer, settings file reader, source type,
    /// plan item filters, session and status readers, comparer factory, version file reader, table
    /// names, notifications reader, SQL writer, API settings and status readers, and events
    /// observer are Online API types. The query builder, folder classifications, parents cache,
    /// parent reader, data reader and matcher are the SharePoint API types.
    /// </summary>
    private static DataClassificationServices CreateSharePointOnlineApiDataSourceResolver()
    {
        var log = new SharePointOnlineApiLogWriter(ProductDataPathAccessor.ProductLogsPath, LogWriterBase.DefaultRichTraceLevel);
        var logger = new EventLogger(log);
        var fileReader = new SharePointOnlineApiDataDiscoveryCoreSettingsFileReader(new EmptyRecordNamesMappingSettingsReader(), log);
        var dataSourceType = SharePointOnlineApiSupportedDataSources.Type;
        var monitoringPlanItemFilters = new SharePointOnlineApiDdcSupportedMonitoringPlanItemTypes();
        var settingsReader = new SharePointOnlineApiSitSessionCacheDataReader(log);
        var statusReader = new SharePointOnlineApiDataClassificationStatusReader(log);
        var comparerFactory = new SharePointOnlineApiMonitoringPlanItemEqualityComparerFactory();
        var dataClassificationCacheVersionReader = new SharePointOnlineApiDataDiscoveryCacheVersionFileReader(log);

        var reader = new DataClassificationSettingsReader(fileReader, dataSourceType, monitoringPlanItemFilters, log);
        var queryBuilder = new SharePointApiDcObjectTypesQueryBuilder();
        var tableNameAccessor = new SharePointOnlineApiDataDiscoveryTableNamesAccessor();
        var folderClassifications = new SharePointApiDataFolderClassificationsReader();
        var dataDiscoveryDataSourceSupportedProperties = new SharePointDataSourceSupportedProperties();
        var dataRecordConvertor = new SharePointDataRecordConvertor(tableNameAccessor, queryBuilder);
        var dataConfigurationReader = new DataDiscoveryConfigurationReader(reader);

        var notificationsReader = new SharePointOnlineApiNotificationsReader(log);
        var smartEventLogger = new SmartEventLogger(logger, new SmartNotificationManager(fileReader, notificationsReader, notificationsReader));
        var throttlingNotificationsReader = new ThrottlingNotificationsReader(log);
        var throttlingLogger = new ThrottlingCommonEventLogger(smartEventLogger, new SmartNotificationManager(fileReader, throttlingNotificationsReader, throttlingNotificationsReader));

        // Configuration read once for this source; a failure here drops only this bag.
        var configuration = dataConfigurationReader.ReadConfiguration();
        var sharePointDataClassificationSqlDataWriter = new SharePointOnlineApiDataClassificationSqlDataWriter(configuration, new DataClassificationDatabaseCreator(configuration), folderClassifications, new DataClassificationPropertiesWriter(), tableNameAccessor, dataSourceType, monitoringPlanItemFilters, queryBuilder, new SharePointObjectsCountByClassesDataWriter(tableNameAccessor), log);
        // Same parents cache type as the SharePoint API factory, here over the Online API SQL
        // writer.
        var parentCache = new SharePointApiDataClassificationParentsCache(queryBuilder, sharePointDataClassificationSqlDataWriter, folderClassifications, log);
        var factory = new DataMatcherFactory(log);
        var versionValidator = factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader);
        var dataClassificationDataWriter = new DataClassificationDataWriter(sharePointDataClassificationSqlDataWriter, configuration);
        // Online API settings are read once here; an exception drops this bag.
        var apiSettings = new SharePointOnlineApiDataClassificationApiSettingsReader(log).Read();
        var dataClassificationApiStatusReader = new SharePointOnlineApiDataClassificationApiStatusReader(log);
        var dataReader = new SharePointDataClassificationApiDataReader(
            configuration,
            tableNameAccessor,
            queryBuilder,
            log,
            apiSettings,
            dataClassificationApiStatusReader);
        var parentReader = new SharePointDataClassificationParentReader(tableNameAccessor, sharePointDataClassificationSqlDataWriter, queryBuilder, parentCache, log);
        // Reuses SharePointApiStateInTimeDataMatcher with the Online API table names, readers and
        // SQL writer.
        var sitDataMatcher = new SharePointApiStateInTimeDataMatcher(configuration,
            dataClassificationDataWriter,
            folderClassifications,
            new DataClassificationPropertiesWriter(),
            tableNameAccessor,
            new DataClassificationPageBatchReader(configuration),
            comparerFactory,
            dataDiscoveryDataSourceSupportedProperties,
            log,
            dataReader,
            dataClassificationApiStatusReader,
            dataClassificationApiStatusReader,
            parentReader,
            sharePointDataClassificationSqlDataWriter);
        var eventsObserver = new SharePointOnlineApiDataClassificationEventsObserver(configuration, 
                                                                    sitDataMatcher, 
                                                                    statusReader,
                                                                    statusReader, 
                                                                    factory.CreateWorkerController(versionValidator),
                                                                    factory.CreateMemoryManagement(configuration),
                                                                    factory.CreateSitStatusReader(dataSourceType, settingsReader, settingsReader),
                                                                    factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader),
                                                                    dataDiscoveryDataSourceSupportedProperties, log,
                                                                    throttlingLogger);
        // Reuses SharePointSitStatusSubscription; the Online API data source type distinguishes
        // it.
        var subscription = new SharePointSitStatusSubscription(dataSourceType, log);
        var observer = new DataClassificationSettingsEventsObserver(configuration, 
                                                           eventsObserver,
                                                           factory.CreateWorkerController(factory.CreateVersionValidator(configuration, fileReader, dataClassificationCacheVersionReader, dataClassificationCacheVersionReader)),
                                            dataConfigurationReader, fileReader, subscription, monitoringPlanItemFilters, log);
        // Registers the same set of services as the SharePoint API bag.
        var services = new DataClassificationServices();
        services.SetSubscription(subscription);
        services.SetDiscoveryConfigurationReader(dataConfigurationReader);
        services.SetDiscoveryCoreSettingsReader(fileReader);
        services.SetSitSessionStatusReader(settingsReader);
        services.SetSitSessionStatusWriter(settingsReader);
        services.SetStatusReader(statusReader);
        services.SetStatusWriter(statusReader);
        services.SetSupportedPlanItemTypes(monitoringPlanItemFilters);
        services.SetPlanItemComparerFactory(comparerFactory);
        services.SetObjectTypesQueryBuilder(queryBuilder);
        services.SetTableNamesAccessor(tableNameAccessor);
        services.SetDataSourceSupportedProperties(dataDiscoveryDataSourceSupportedProperties);
        services.SetDataRecordConvertor(dataRecordConvertor);
        services.SetObjectsCountByClasses(folderClassifications);
        services.SetObjectsCountDataWriter(new SharePointObjectsCountByClassesDataWriter(tableNameAccessor));
        services.SetVersionReader(dataClassificationCacheVersionReader);
        services.SetVersionWriter(dataClassificationCacheVersionReader);
        services.SetLogWriter(log);
        services.SetDataClassificationWriter(dataClassificationDataWriter);
        services.SetDiscoveryConfiguration(configuration);
        services.SetDiscoveryScanWriter(new DataClassificationPropertiesWriter());
        services.SetEventsObserver(eventsObserver);
        services.SetSettingsEventsObserver(observer);
        return services;
    }
}
