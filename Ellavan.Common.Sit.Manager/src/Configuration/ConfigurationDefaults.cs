/*
 * Provides one shared, fixed set of default configuration values through IConfigurationDefaults.
 * All values are built once, in field initializers, when the single instance is created during
 * type initialization. The public properties only hand back those prebuilt fields, so repeated
 * reads return the same values. The defaults cover container session retention, item snapshot
 * backups, database import, upload and deadlock settings, and common failure and CPU limits. They
 * also include one root-service entry for each of three scopes, plus three name-keyed tables. Each
 * table entry combines an enabled flag, a thread policy, a schedule, two retry options and an
 * error-handling value.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Configuration;
using Ellavan.Common.Sit.Database.Configuration;
using Ellavan.Common.Sit.Collect;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.CpuThrottling;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.Manager.Configuration
{
    /// <summary>
    /// Has no access modifier, so it is internal to its assembly. Because its only constructor is
    /// private, Instance is the sole way to obtain the defaults.
    /// </summary>
    class ConfigurationDefaults : IConfigurationDefaults
    {
        #region Instance
        /// <summary>
        /// The static readonly initializer runs once during type initialization, which the runtime
        /// performs on one thread. All instance field initializers below run inside this single
        /// construction.
        /// </summary>
        private static readonly ConfigurationDefaults _instance = new ConfigurationDefaults();
        /// <summary>
        /// Private, so no other code can create a second set of defaults with separately built
        /// objects.
        /// </summary>
        private ConfigurationDefaults() { }

        /// <summary>
        /// Always returns the same object, so every caller reads the same field values.
        /// </summary>
        public static ConfigurationDefaults Instance
        {
            get
            {
                return _instance;
            }
        }
        #endregion

        #region IConfigurationDefaults implements
        /// <summary>
        /// Keeps a statistics history of length 120. new TimeSpan(3, 0, 0, 0) takes days, hours,
        /// minutes and seconds, so each saved period is 3 days.
        /// </summary>
        private readonly ContainerConfiguration _containerConfiguration = new ContainerConfiguration(
            statisticsHistoryLength: 120,
            activeSessionSavedPeriod: new TimeSpan(3, 0, 0, 0),
            inactiveSessionSavedPeriod: new TimeSpan(3, 0, 0, 0));
        
        /// <summary>
        /// Passes null as the first constructor argument. The snapshot collector keeps 3 inactive
        /// backups locally and 3 remotely.
        /// </summary>
        private readonly ItemConfiguration _itemConfiguration = new ItemConfiguration(null, new CleanSnapshotCollectorConfiguration(
            localInactiveBackupCount: 3,
            remoteInactiveBackupCount: 3));

        /// <summary>
        /// Casting 100 to ulong makes each cache-size product ulong: 100 * 1024 * 1024 =
        /// 104,857,600 bytes (100 MiB) for both the data and links caches. The hex maxFileSize
        /// 0x3FFFFFFF is 1,073,741,823, one less than 2^30. The item key list starts empty. Both
        /// deadlock retry settings are the same: up to 5 retries, 1 second apart.
        /// </summary>
        private readonly DatabaseConfiguration _databaseConfiguration = new DatabaseConfiguration(
            new BulkImportSettings(
                dataCacheSize: (ulong)100 * 1024 * 1024,
                updatesPerTransaction: 5000,
                linksCacheSize: (ulong)100 * 1024 * 1024,
                linksPerTransaction: 5000,
                sensitiveAccessCacheCount: 50000,
                scanNodeCacheCount: 50000,
                securityChangeUpdatesPerTransaction: 5000),
            new Database.Configuration.UploadConfiguration(
                port: 37707,
                securityIdPath: null,
                dataBufferSize: 100000,
                threadCount: 10,
                uploadJobCount: 2,
                maxFileSize: 0x3FFFFFFF,
                portRentalTime: 600.0,
                sessionTimeout: 86400.0,
                itemUploadRetryPeriod: TimeSpan.FromHours(1),
                itemLocked: LockStatus.ReadOnly),
            new List<ItemKey>(),
            new ConnectionConfiguration(false, false, null, null, null, null, -1),
            new Database.Configuration.DeadlockRetryConfiguration(maxRetryCount: 5, retryPeriod: TimeSpan.FromSeconds(1)),
            new Database.Configuration.DeadlockRetryConfiguration(maxRetryCount: 5, retryPeriod: TimeSpan.FromSeconds(1)));
        

        /// <summary>
        /// Allows 4 failures within the failure window. CPU throttling is set to Low mode with the
        /// value 50.
        /// </summary>
        private readonly CommonConfiguration _commonConfiguration = new CommonConfiguration(
            maxFailureCountInWindow: 4,
            cpuThrottling: new CpuThrottlingSettings(CpuThrottlingMode.Low, 50));
        

        /// <summary>
        /// Root entry for the manager's own service key. It is enabled and runs on the scheduler
        /// thread, with no schedule, no retry in either retry slot, and error handling 0. The
        /// container and item root entries below have the same shape and differ only in their key.
        /// </summary>
        private readonly KeyValuePair<string, ServiceConfigurationExtended> _commonRootServiceOptions = new KeyValuePair<string, ServiceConfigurationExtended>(Manager.Constants.ROOT_SERVICE_KEY, new ServiceConfigurationExtended(true, ThreadPolicy.SchedulerThread, new NoScheduleOptions(false), 
Ellavan.Common.Sit.OperationService.Configuration.Retry.NoRetryOptions.Instance, Ellavan.Common.Sit.OperationService.Configuration.Retry.NoRetryOptions.Instance, new ErrorHandlingConfiguration(0)));
        
        private readonly KeyValuePair<string, ServiceConfigurationExtended> _containerRootServiceOptions = new KeyValuePair<string, ServiceConfigurationExtended>(global::Ellavan.Common.Sit.Container.Constants.ROOT_SERVICE_KEY, new ServiceConfigurationExtended(true, ThreadPolicy.SchedulerThread, new NoScheduleOptions(false), 
//when container service is not responding we shouldn't retry its initialization as it may block host, so override host settings
Ellavan.Common.Sit.OperationService.Configuration.Retry.NoRetryOptions.Instance, Ellavan.Common.Sit.OperationService.Configuration.Retry.NoRetryOptions.Instance, new ErrorHandlingConfiguration(0)));
        
        private readonly KeyValuePair<string, ServiceConfigurationExtended> _itemRootServiceOptions = new KeyValuePair<string, ServiceConfigurationExtended>(global::Ellavan.Common.Sit.Item.Constants.ROOT_SERVICE_KEY, new ServiceConfigurationExtended(true, ThreadPolicy.SchedulerThread, new NoScheduleOptions(false), 
//when item service is not responding we shouldn't retry its initialization as it may block host, so override host settings
Ellavan.Common.Sit.OperationService.Configuration.Retry.NoRetryOptions.Instance, Ellavan.Common.Sit.OperationService.Configuration.Retry.NoRetryOptions.Instance, new ErrorHandlingConfiguration(0)));

        #region Container services
        /// <summary>
        /// Indexer-style initializers call the dictionary setter, so a repeated key silently
        /// replaces the earlier entry instead of throwing. Keys are matched with the default
        /// ordinal, case-sensitive string comparer, so lookups must use the exact text. Spans built
        /// from ticks work like this: 30 * TimeSpan.TicksPerSecond = 300,000,000 ticks = 30
        /// seconds. For example, DeleteOutdatedIds runs every 5 minutes, and each retry slot allows
        /// 4 retries 1 minute apart. "Statistics" is the only entry on ThreadPolicy.CurrentThread,
        /// and "StatisticsDelete" is the only one whose periodic schedule passes false.
        /// </summary>
        private readonly IReadOnlyDictionary<string, ServiceConfigurationExtended> _commonServicesConfiguration = new Dictionary<string, ServiceConfigurationExtended>
        {
            [Name.CHECK_STATISTICS] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromSeconds(10), true),
                NoRetryOptions.Instance, NoRetryOptions.Instance, new ErrorHandlingConfiguration(91)),
            ["SiteUpgradePerformanceCleanup"] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromMinutes(10), true),
                //30 seconds
                new PereodicRetryOptions(new TimeSpan(30 * TimeSpan.TicksPerSecond), 19), new PereodicRetryOptions(new TimeSpan(30 * TimeSpan.TicksPerSecond), 19), new ErrorHandlingConfiguration(21)),
            ["PersistInfo"] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromHours(1), true),
                //30 seconds, then 5 minutes
                new PereodicRetryOptions(new TimeSpan(30 * TimeSpan.TicksPerSecond), 19), new PereodicRetryOptions(new TimeSpan(5 * TimeSpan.TicksPerMinute), 11), new ErrorHandlingConfiguration(13)),
            ["Statistics"] = new ServiceConfigurationExtended(true, ThreadPolicy.CurrentThread, new NoScheduleOptions(false),
                NoRetryOptions.Instance, NoRetryOptions.Instance, new ErrorHandlingConfiguration(0)), //do not save just update statistics locally
            ["StatisticsDelete"] = new ServiceConfigurationExtended(true, ThreadPolicy.SchedulerThread, new PereodicScheduleOptions(TimeSpan.FromHours(4), false),
                //sort transaction can cause to: "Transaction (Process ID {0}) was deadlocked on thread | communication buffer resources with another process and has been chosen as the deadlock victim. Rerun the transaction" error. To avoid this we should increase time between retry
                //15 minutes
                new PereodicRetryOptions(new TimeSpan(15 * TimeSpan.TicksPerMinute), 15), new PereodicRetryOptions(new TimeSpan(15 * TimeSpan.TicksPerMinute), 15), new ErrorHandlingConfiguration(0)),
            ["DeleteOutdatedIds"] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromMinutes(5), true),
                //1 minute
                new PereodicRetryOptions(new TimeSpan(1 * TimeSpan.TicksPerMinute), 4), new PereodicRetryOptions(new TimeSpan(1 * TimeSpan.TicksPerMinute), 4), new ErrorHandlingConfiguration(16)),
            ["DeleteOutdatedQueue"] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromHours(4), true),
                //1 hour
                new PereodicRetryOptions(new TimeSpan(1 * TimeSpan.TicksPerHour), 3), new PereodicRetryOptions(new TimeSpan(1 * TimeSpan.TicksPerHour), 3), new ErrorHandlingConfiguration(0)),
        };

        /// <summary>
        /// Two schedule kinds appear here. Most entries use a periodic schedule, while the two
        /// sensitive-file-access and inactive-computers report entries use DailyScheduleOptions
        /// with a one-day span plus a 4-hour or 3-hour span. GENERATE_INACTIVE_COMPUTERS_REPORT is
        /// one of the few entries whose two retry slots differ: 60 retries at 1 minute, then 4 at
        /// 15 minutes. The four Database* entries are identical: daily, 6 retries 4 hours apart in
        /// both slots, error handling 7. If two constant keys resolve to the same string, the later
        /// entry wins without error.
        /// </summary>
        private readonly IReadOnlyDictionary<string, ServiceConfigurationExtended> _containerServicesConfiguration = new Dictionary<string, ServiceConfigurationExtended>
        {
            [global::Ellavan.Common.Sit.Maintenance.Constants.Name.SENSITIVE_FILE_ACCESS_REPORT] = new ServiceConfigurationExtended(true, ThreadPolicy.SchedulerThread, new DailyScheduleOptions(TimeSpan.FromDays(1), TimeSpan.FromHours(4), false),
                //10 seconds
                new PereodicRetryOptions(new TimeSpan(10 * TimeSpan.TicksPerSecond), 12), new PereodicRetryOptions(new TimeSpan(10 * TimeSpan.TicksPerSecond), 12), new ErrorHandlingConfiguration(0)),
            [global::Ellavan.Common.Sit.Maintenance.Constants.ServiceNames.DISPOSABLE_SENSITIVE_FILE_ACCESS_REPORT] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new NoScheduleOptions(false),
                NoRetryOptions.Instance, NoRetryOptions.Instance, new ErrorHandlingConfiguration(0)),
            [global::Ellavan.Common.Sit.Maintenance.Constants.Name.MAINTENANCE] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new NoScheduleOptions(false),
                //30 seconds
                new PereodicRetryOptions(new TimeSpan(30 * TimeSpan.TicksPerSecond), 10), new PereodicRetryOptions(new TimeSpan(30 * TimeSpan.TicksPerSecond), 10), new ErrorHandlingConfiguration(9)),
            [global::Ellavan.Common.Sit.Account.Constants.ServiceNames.PROCESS_EVENT] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromMinutes(15), true),
                //30 seconds
                new PereodicRetryOptions(new TimeSpan(30 * TimeSpan.TicksPerSecond), 29), new PereodicRetryOptions(new TimeSpan(30 * TimeSpan.TicksPerSecond), 29), new ErrorHandlingConfiguration(11)),
            [global::Ellavan.Common.Sit.Maintenance.Constants.ServiceNames.GENERATE_INACTIVE_COMPUTERS_REPORT] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new DailyScheduleOptions(TimeSpan.FromDays(1), TimeSpan.FromHours(3), false),
                //1 minute, then 15 minutes
                new PereodicRetryOptions(new TimeSpan(1 * TimeSpan.TicksPerMinute), 60), new PereodicRetryOptions(new TimeSpan(15 * TimeSpan.TicksPerMinute), 4), new ErrorHandlingConfiguration(5)),
            [global::Ellavan.Common.Sit.Maintenance.Constants.ServiceNames.PERIODIC_SENSITIVE_FILE_ACCESS_REPORT] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromHours(4), true),
                //15 minutes
                new PereodicRetryOptions(new TimeSpan(15 * TimeSpan.TicksPerMinute), 15), new PereodicRetryOptions(new TimeSpan(15 * TimeSpan.TicksPerMinute), 15), new ErrorHandlingConfiguration(17)),
            [global::Ellavan.Common.Sit.Maintenance.Constants.ServiceNames.CLEAN_CACHE] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
                NoRetryOptions.Instance, NoRetryOptions.Instance, new ErrorHandlingConfiguration(0)),
            [global::Ellavan.Common.Sit.Maintenance.Constants.ServiceNames.GENERATE_INACTIVE_COMPUTERS_REPORT_REMOTE] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromMinutes(15), true),
                //1 minute
                new PereodicRetryOptions(new TimeSpan(1 * TimeSpan.TicksPerMinute), 14), new PereodicRetryOptions(new TimeSpan(1 * TimeSpan.TicksPerMinute), 14), new ErrorHandlingConfiguration(16)),
            ["AvailabilityCheck"] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
                //4 hours
                new PereodicRetryOptions(new TimeSpan(4 * TimeSpan.TicksPerHour), 6), new PereodicRetryOptions(new TimeSpan(4 * TimeSpan.TicksPerHour), 6), new ErrorHandlingConfiguration(7)),
            ["DatabaseIndices"] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
                //4 hours
                new PereodicRetryOptions(new TimeSpan(4 * TimeSpan.TicksPerHour), 6), new PereodicRetryOptions(new TimeSpan(4 * TimeSpan.TicksPerHour), 6), new ErrorHandlingConfiguration(7)),
            ["DatabaseCompact"] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
                //4 hours
                new PereodicRetryOptions(new TimeSpan(4 * TimeSpan.TicksPerHour), 6), new PereodicRetryOptions(new TimeSpan(4 * TimeSpan.TicksPerHour), 6), new ErrorHandlingConfiguration(7)),
            ["DatabaseArchive"] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
                //4 hours
                new PereodicRetryOptions(new TimeSpan(4 * TimeSpan.TicksPerHour), 6), new PereodicRetryOptions(new TimeSpan(4 * TimeSpan.TicksPerHour), 6), new ErrorHandlingConfiguration(7)),
            ["DatabaseBackup"] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
                //4 hours
                new PereodicRetryOptions(new TimeSpan(4 * TimeSpan.TicksPerHour), 6), new PereodicRetryOptions(new TimeSpan(4 * TimeSpan.TicksPerHour), 6), new ErrorHandlingConfiguration(7)),
        };
        #endregion

        #region Item services
        /// <summary>
        /// Kept separate from the common table, so Name.STATISTICS here never collides with the
        /// "Statistics" literal key there. MAINTENANCE is the only entry whose second retry slot
        /// uses ScalableRetryOptions, built from 5, 2, a 5-second span and a 230-minute span. Its
        /// first slot allows 60 retries 5 seconds apart. STATISTICS is the only entry here that
        /// passes true to NoScheduleOptions.
        /// </summary>
        private readonly IReadOnlyDictionary<string, ServiceConfigurationExtended> _itemServicesConfiguration = new Dictionary<string, ServiceConfigurationExtended>
        {
            [global::Ellavan.Common.Sit.Maintenance.Constants.ServiceNames.MAINTENANCE] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new NoScheduleOptions(false),
                //5 seconds
                new PereodicRetryOptions(new TimeSpan(5 * TimeSpan.TicksPerSecond), 60), new ScalableRetryOptions(5, 2, TimeSpan.FromSeconds(5), TimeSpan.FromMinutes(230)), new ErrorHandlingConfiguration(6)),
            [Name.STATISTICS] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new NoScheduleOptions(true),
                //30 seconds
                new PereodicRetryOptions(new TimeSpan(30 * TimeSpan.TicksPerSecond), 10), new PereodicRetryOptions(new TimeSpan(30 * TimeSpan.TicksPerSecond), 10), new ErrorHandlingConfiguration(11)),
            [global::Ellavan.Common.Sit.Maintenance.Constants.ServiceNames.VALIDATE] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromDays(1), true),
                //4 hours
                new PereodicRetryOptions(new TimeSpan(4 * TimeSpan.TicksPerHour), 6), new PereodicRetryOptions(new TimeSpan(4 * TimeSpan.TicksPerHour), 6), new ErrorHandlingConfiguration(7)),
            [global::Ellavan.Common.Sit.Maintenance.Constants.ServiceNames.PERSIST_INFO] = new ServiceConfigurationExtended(true, ThreadPolicy.TaskThread, new PereodicScheduleOptions(TimeSpan.FromMinutes(15), true),
                //30 seconds
                new PereodicRetryOptions(new TimeSpan(30 * TimeSpan.TicksPerSecond), 29), new PereodicRetryOptions(new TimeSpan(30 * TimeSpan.TicksPerSecond), 29), new ErrorHandlingConfiguration(11)),
        };
        #endregion

        /// <summary>
        /// These expression-bodied properties build nothing. Each one returns the field created
        /// when the instance was constructed, so repeated reads give the same values.
        /// </summary>
        public ContainerConfiguration ContainerConfiguration => _containerConfiguration;
        public ItemConfiguration ItemConfiguration => _itemConfiguration;
        public DatabaseConfiguration DatabaseConfiguration => _databaseConfiguration;
        public CommonConfiguration CommonConfiguration => _commonConfiguration;
        /// <summary>
        /// KeyValuePair is a struct, so each read returns a copy of the pair. The key and value
        /// inside it are the ones stored in the field.
        /// </summary>
        public KeyValuePair<string, ServiceConfigurationExtended> CommonRootServiceConfiguration => _commonRootServiceOptions;
        public KeyValuePair<string, ServiceConfigurationExtended> ContainerRootServiceConfiguration => _containerRootServiceOptions;
        public KeyValuePair<string, ServiceConfigurationExtended> ItemRootServiceConfiguration => _itemRootServiceOptions;
        /// <summary>
        /// Exposed as IReadOnlyDictionary, so the interface offers only lookup and enumeration of
        /// the prebuilt tables.
        /// </summary>
        public IReadOnlyDictionary<string, ServiceConfigurationExtended> CommonServicesConfiguration => _commonServicesConfiguration;
        public IReadOnlyDictionary<string, ServiceConfigurationExtended> ContainerServiceConfiguration => _containerServicesConfiguration;
        public IReadOnlyDictionary<string, ServiceConfigurationExtended> ItemServicesConfiguration => _itemServicesConfiguration;
        #endregion
    }
}
