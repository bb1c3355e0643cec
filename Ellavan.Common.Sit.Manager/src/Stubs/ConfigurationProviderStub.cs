/*
 * Supplies a fixed, in-memory configuration for every member of IConfigurationProvider, built
 * entirely from static fields and properties of this class. Service settings live in three
 * name-keyed tables (common, item, container) that are turned into OperationKey-keyed
 * dictionaries: once, at type initialization, for the common table, and on every lookup for the
 * item and container tables. All per-key providers ignore which container or item is asked for and
 * answer from one static container key and one static item key. The members are virtual or
 * protected, so subclasses can override single providers and reuse the shared values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Configuration;
using Ellavan.Common.Sit.Configuration.License;
using Ellavan.Common.Sit.Collect;
using Ellavan.Common.Sit.CpuThrottling;
using Ellavan.Common.Sit.Database.Configuration;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions.Configuration;

namespace Ellavan.Common.Sit.Manager.Stubs
{
    public class ConfigurationProviderStub : IConfigurationProvider
    {
        /// <summary>
        /// Static initializers run in textual order, so this field must stay above ItemKey and
        /// commonServicesConfiguration, which read it; moved below them, they would see null. It is
        /// not readonly, so a subclass can reassign it, but only members that read it at call time
        /// (ContainersProvider, the container service lookup) would see the new value.
        /// </summary>
        protected static ContainerKey ContainerKey = new ContainerKey(new Guid("11111111-1111-1111-1111-111111111111"));
        /// <summary>
        /// The only item known to this class; ItemsProvider, the database configuration's item list
        /// and the extra entry in the container service lookup all refer to this same instance.
        /// </summary>
        protected static ItemKey ItemKey = new ItemKey(new Guid("22222222-2222-2222-2222-222222222222"), "ItemKey", ContainerKey);

        /// <summary>
        /// Shared by three consumers: the common table's container-operation entry,
        /// CommonRootServiceConfigurationProvider, and the item-operation entry added to every
        /// container lookup. It must be initialized before commonServicesConfiguration, which
        /// copies the reference at type initialization; reassigning it later changes the other two
        /// consumers but not that table.
        /// </summary>
        protected static ServiceConfigurationExtended RootServiceConfiguration = new ServiceConfigurationExtended(true, ThreadPolicy.Multi, new NoScheduleOptions(false), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 12), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 12), new ErrorHandlingConfiguration(0));

        /// <summary>
        /// Built once: the seven name-keyed entries are converted with ToCommonOperationKey, the
        /// container-operation entry for ContainerKey is appended, and the second ToDictionary
        /// yields eight entries if all keys differ. A repeated converted key makes ToDictionary
        /// throw, which surfaces as a TypeInitializationException on first use of the class. The
        /// cast fixes the key type to OperationKey, because IReadOnlyDictionary is invariant in its
        /// key type. In the index-initializer form, two constants with the same string would
        /// silently keep the later value.
        /// </summary>
        private static readonly IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended> commonServicesConfiguration =
            new Dictionary<string, ServiceConfigurationExtended>
            {
                [DefaultKeys.ATTACHMENTS_PURGER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromSeconds(10), true), new PereodicRetryOptions(TimeSpan.FromSeconds(1), 9), new PereodicRetryOptions(TimeSpan.FromSeconds(1), 9), new ErrorHandlingConfiguration(31)),
                [DefaultKeys.COLLECT_CLEANER] = new ServiceConfigurationExtended(true, ThreadPolicy.Multi, new NoScheduleOptions(true), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 12), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 12), new ErrorHandlingConfiguration(21)),
                [DefaultKeys.COLLECT_UPLOADER] = new ServiceConfigurationExtended(true, ThreadPolicy.Multi, new NoScheduleOptions(true), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 12), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 12), new ErrorHandlingConfiguration(21)),
                [DefaultKeys.DATABASE_MIGRATOR] = new ServiceConfigurationExtended(true, ThreadPolicy.SingleBackground, new NoScheduleOptions(false), NoRetryOptions.Instance, NoRetryOptions.Instance, new ErrorHandlingConfiguration(0)),
                [DefaultKeys.INTERNAL_DATA_UPGRADER_MANAGER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromMinutes(1), true), new ScalableRetryOptions(3, 2, TimeSpan.FromSeconds(10), TimeSpan.FromMinutes(5)), new ScalableRetryOptions(3, 2, TimeSpan.FromSeconds(10), TimeSpan.FromMinutes(5)), new ErrorHandlingConfiguration(5)),
                [DefaultKeys.NEW_EVENTS_MANAGER] = new ServiceConfigurationExtended(true, ThreadPolicy.Multi, new PereodicScheduleOptions(TimeSpan.FromMinutes(5), false), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 30), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 30), new ErrorHandlingConfiguration(0)),
                [DefaultKeys.NEW_EVENT_PROCESSOR] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromMinutes(1), true), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 6), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 6), new ErrorHandlingConfiguration(8)),
            }.ToDictionary(keyValuePair => (OperationKey)keyValuePair.Key.ToCommonOperationKey(), keyValuePair => keyValuePair.Value)
                .Concat(new KeyValuePair<OperationKey, ServiceConfigurationExtended>(DefaultKeys.COMMON_CONTAINER_OPERATION.ToContainerOperationKey(ContainerKey), RootServiceConfiguration))
                .ToDictionary(keyValuePair => keyValuePair.Key, keyValuePair => keyValuePair.Value);

        /// <summary>
        /// Kept keyed by plain names because the item key is only known at lookup time;
        /// GetItemServicesConfiguration converts these four entries for the requested item on every
        /// call.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, ServiceConfigurationExtended> itemServicesConfiguration = new Dictionary<string, ServiceConfigurationExtended>
        {
            [DefaultKeys.ATTACHMENTS_PURGER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new NoScheduleOptions(false), new ScalableRetryOptions(10, 1, TimeSpan.FromSeconds(10), TimeSpan.FromHours(3)), new PereodicRetryOptions(TimeSpan.FromMinutes(1), 10), new ErrorHandlingConfiguration(5)),
            [DefaultKeys.COLLECT_CLEANER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new NoScheduleOptions(true), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 12), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 12), new ErrorHandlingConfiguration(13)),
            [DefaultKeys.COLLECT_UPLOADER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromMinutes(15), true), new PereodicRetryOptions(TimeSpan.FromMinutes(1), 15), new PereodicRetryOptions(TimeSpan.FromMinutes(1), 15), new ErrorHandlingConfiguration(14)),
            [DefaultKeys.EXTERNAL_DATA_HISTORICAL_DOWNLOADER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromMinutes(2), true), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 11), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 11), new ErrorHandlingConfiguration(17)),
        };

        /// <summary>
        /// Thirteen name-keyed entries, converted for the requested container on every lookup.
        /// COLLECT_CLEANER uses NoRetryOptions for both retry slots, while other entries pair a
        /// schedule with periodic or scalable retries.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, ServiceConfigurationExtended> containerServicesConfiguration = new Dictionary<string, ServiceConfigurationExtended>
        {
            [DefaultKeys.ATTACHMENTS_PURGER] = new ServiceConfigurationExtended(true, ThreadPolicy.Multi, new PereodicScheduleOptions(TimeSpan.FromMinutes(1), true), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 6), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 6), new ErrorHandlingConfiguration(0)),
            [DefaultKeys.COLLECT_CLEANER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new NoScheduleOptions(false), NoRetryOptions.Instance, NoRetryOptions.Instance, new ErrorHandlingConfiguration(0)),
            [DefaultKeys.NEW_EVENTS_MANAGER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new NoScheduleOptions(false), new PereodicRetryOptions(TimeSpan.FromSeconds(30), 10), new PereodicRetryOptions(TimeSpan.FromSeconds(30), 10), new ErrorHandlingConfiguration(9)),
            [DefaultKeys.COLLECTION_DATA_HISTORICAL_DOWNLOADER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromMinutes(5), true), new PereodicRetryOptions(TimeSpan.FromMinutes(1), 5), new PereodicRetryOptions(TimeSpan.FromMinutes(1), 5), new ErrorHandlingConfiguration(17)),
            [DefaultKeys.COLLECTION_DATA_HISTORICAL_UPLOADER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromMinutes(1), false), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 30), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 30), new ErrorHandlingConfiguration(5)),
            [DefaultKeys.COLLECTION_DATA_INTERNAL_DOWNLOADER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromMinutes(5), true), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 30), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 30), new ErrorHandlingConfiguration(17)),
            [DefaultKeys.COLLECTION_DATA_INTERNAL_UPLOADER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromMinutes(15), true), new PereodicRetryOptions(TimeSpan.FromMinutes(1), 15), new PereodicRetryOptions(TimeSpan.FromMinutes(1), 15), new ErrorHandlingConfiguration(17)),
            [DefaultKeys.COLLECTION_DATA_UPLOADER] = new ServiceConfigurationExtended(true, ThreadPolicy.Multi, new PereodicScheduleOptions(TimeSpan.FromMinutes(1), true), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 5), new PereodicRetryOptions(TimeSpan.FromSeconds(10), 5), new ErrorHandlingConfiguration(12)),
            [DefaultKeys.SESSIONS_DATA_DOWNLOADER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromMinutes(15), true), new PereodicRetryOptions(TimeSpan.FromMinutes(1), 15), new PereodicRetryOptions(TimeSpan.FromMinutes(1), 15), new ErrorHandlingConfiguration(7)),
            [DefaultKeys.SESSIONS_DATA_UPLOADER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromMinutes(15), true), new PereodicRetryOptions(TimeSpan.FromMinutes(1), 15), new PereodicRetryOptions(TimeSpan.FromMinutes(1), 15), new ErrorHandlingConfiguration(7)),
            [DefaultKeys.COLLECT_EVENTS_PROCESSOR] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromMinutes(1), true), new ScalableRetryOptions(3, 2, TimeSpan.FromSeconds(1), TimeSpan.FromMinutes(1)), new ScalableRetryOptions(3, 2, TimeSpan.FromSeconds(1), TimeSpan.FromMinutes(1)), new ErrorHandlingConfiguration(5)),
            [DefaultKeys.COLLECT_LOADER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromMinutes(1), true), new ScalableRetryOptions(3, 2, TimeSpan.FromSeconds(1), TimeSpan.FromMinutes(1)), new ScalableRetryOptions(3, 2, TimeSpan.FromSeconds(1), TimeSpan.FromMinutes(1)), new ErrorHandlingConfiguration(5)),
            [DefaultKeys.EXTERNAL_STATUS_DOWNLOADER] = new ServiceConfigurationExtended(true, ThreadPolicy.Single, new PereodicScheduleOptions(TimeSpan.FromMinutes(1), true), new ScalableRetryOptions(3, 2, TimeSpan.FromSeconds(1), TimeSpan.FromMinutes(1)), new ScalableRetryOptions(3, 2, TimeSpan.FromSeconds(1), TimeSpan.FromMinutes(1)), new ErrorHandlingConfiguration(5)),
        };

        /// <summary>
        /// One shared instance handed out for every container key. Its item list holds the static
        /// ItemKey, matching what ItemsProvider returns. The two deadlock retry settings are
        /// separate instances with equal values.
        /// </summary>
        private static readonly DatabaseConfiguration databaseConfiguration = new DatabaseConfiguration(
            new BulkImportSettings(104857600, 5000, 104857600, 5000, 50000, 50000, 5000),

            new UploadConfiguration(
                37707,
                "SQL Server Native Client 11.0",
                100000,

                10,

                2,

                1073741823,

                600,

                86400,
                TimeSpan.FromHours(1),
                LockStatus.Unlocked
            ),

            new List<ItemKey> { ItemKey },

            new ConnectionConfiguration(true, false, ".", "master", "db", "mydb", 34),

            new DeadlockRetryConfiguration(5, TimeSpan.FromSeconds(1)),
            new DeadlockRetryConfiguration(5, TimeSpan.FromSeconds(1))
        );

        /// <summary>
        /// Returns at once without checking the token. Every value is either a constant or rebuilt
        /// from static members on each access, so there is nothing cached to reload.
        /// </summary>
        public void Refresh(ICancellationToken cancellationToken)
        {
        }

        /// <summary>
        /// Passes the GetTestLicense method group as a delegate, so reading this property does not
        /// call it. Like every provider property here, each read creates a new provider object.
        /// </summary>
        public virtual IProvider<ILicenseData> LicenseProvider => new LazyInitializationProvider<ILicenseData>(LicenseData.GetTestLicense);

        public virtual IProvider<CommonConfiguration> CommonConfigurationProvider => new InstanceProvider<CommonConfiguration>(CommonConfiguration);

        public virtual IProvider<LocalSessionsConfiguration> LocalSessionsConfigurationProvider => new InstanceProvider<LocalSessionsConfiguration>(LocalSessionsConfiguration);

        public virtual IProvider<RemoteSessionsConfiguration> RemoteSessionsConfigurationProvider => new InstanceProvider<RemoteSessionsConfiguration>(RemoteSessionsConfiguration);

        /// <summary>
        /// Builds a new one-entry dictionary per read that maps the current ContainerKey to
        /// Enabled, so a reassigned ContainerKey is picked up.
        /// </summary>
        public virtual IProvider<IReadOnlyDictionary<ContainerKey, ContainerState>> ContainersProvider => new InstanceProvider<IReadOnlyDictionary<ContainerKey, ContainerState>>(new Dictionary<ContainerKey, ContainerState>{{ContainerKey, ContainerState.Enabled}});

		/// <summary>
		/// The container argument is ignored. Each call returns a new list holding the same
		/// ItemKey, so a caller that changes the returned collection does not affect later calls.
		/// </summary>
		public virtual IProvider<ContainerKey, ICollection<ItemKey>> ItemsProvider => new ProviderFunction<ContainerKey, ICollection<ItemKey>>(x => new List<ItemKey>{ItemKey});

        /// <summary>
        /// Every container key gets equal settings, but the ContainerConfiguration property builds
        /// a fresh instance on each call.
        /// </summary>
        public virtual IProvider<ContainerKey, ContainerConfiguration> ContainerConfigurationProvider => new ProviderFunction<ContainerKey, ContainerConfiguration>(x => ContainerConfiguration);

        public virtual IProvider<ItemKey, ItemConfiguration> ItemConfigurationProvider => new ProviderFunction<ItemKey, ItemConfiguration>(x => ItemConfiguration);

        /// <summary>
        /// Derives the display name from the key's Id, so different containers get different names
        /// even though all other container data is shared.
        /// </summary>
        public virtual IProvider<ContainerKey, string> ContainerDisplayNameProvider => new ProviderFunction<ContainerKey, string>(x => x.Id.ToString());

        public virtual IProvider<ServiceConfigurationExtended> CommonRootServiceConfigurationProvider => new InstanceProvider<ServiceConfigurationExtended>(RootServiceConfiguration);

        /// <summary>
        /// Unlike the configuration properties above, this returns the one static
        /// DatabaseConfiguration instance for every key, so all callers share that object.
        /// </summary>
        public virtual IProvider<ContainerKey, DatabaseConfiguration> ContainerDatabaseConfigurationProvider => new ProviderFunction<ContainerKey, DatabaseConfiguration>(x => DatabaseConfiguration);

        public virtual IProvider<IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>> CommonServicesConfigurationProvider => new InstanceProvider<IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>>(CommonServicesConfiguration);

        /// <summary>
        /// Builds the item's dictionary each time the provider is asked, so the result always
        /// reflects the item key passed in.
        /// </summary>
        public virtual IProvider<ItemKey, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>> ItemServicesConfigurationProvider => new ProviderFunction<ItemKey, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>>(x => GetItemServicesConfiguration(x));

        public virtual IProvider<ContainerKey, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>> ContainerServicesConfigurationProvider => new ProviderFunction<ContainerKey, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>>(containerKey => GetContainerServicesConfiguration(containerKey));

        protected static IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended> GetItemServicesConfiguration(ItemKey itemKey)
        {
            return ItemServicesConfiguration.ToDictionary(keyValuePair => (OperationKey)keyValuePair.Key.ToItemOperationKey(itemKey), keyValuePair => keyValuePair.Value);
        }

        /// <summary>
        /// Converts the thirteen container entries with the requested containerKey, then appends
        /// ITEM_OPERATION bound to the static ItemKey with RootServiceConfiguration. That entry is
        /// the same whatever container is passed in. With distinct keys the result has fourteen
        /// entries; a key collision makes the final ToDictionary throw.
        /// </summary>
        protected static IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended> GetContainerServicesConfiguration(ContainerKey containerKey)
        {
            return GetContainerServicesConfigurationByName().ToDictionary(keyValuePair => (OperationKey)keyValuePair.Key.ToContainerOperationKey(containerKey), keyValuePair => keyValuePair.Value).Concat(new KeyValuePair<OperationKey, ServiceConfigurationExtended>(new ItemOperationKey(DefaultKeys.ITEM_OPERATION, ItemKey), RootServiceConfiguration)).ToDictionary(keyValuePair => keyValuePair.Key, keyValuePair => keyValuePair.Value);
        }

        /// <summary>
        /// The expression body builds a new CommonConfiguration on every read, so callers never
        /// share or change one another's instance.
        /// </summary>
        protected static CommonConfiguration CommonConfiguration => new CommonConfiguration(3, new CpuThrottlingSettings(CpuThrottlingMode.None, 50));

        protected static ContainerConfiguration ContainerConfiguration => new ContainerConfiguration(120, TimeSpan.FromDays(3), TimeSpan.FromDays(3));

        /// <summary>
        /// The path is expanded on every read. If TMP is not set, ExpandEnvironmentVariables leaves
        /// the %TMP% text in place.
        /// </summary>
        protected static LocalSessionsConfiguration LocalSessionsConfiguration => new LocalSessionsConfiguration(Environment.ExpandEnvironmentVariables(@"%TMP%\Ellavan17847"));

        /// <summary>
        /// Uses the same expansion rules as the local path, with null for the last two settings.
        /// </summary>
        protected static RemoteSessionsConfiguration RemoteSessionsConfiguration => new RemoteSessionsConfiguration(false, Environment.ExpandEnvironmentVariables(@"%TMP%\Ellavan17847Remote"), null, null);

        /// <summary>
        /// A new instance on every read, with null as its first setting.
        /// </summary>
        protected static ItemConfiguration ItemConfiguration => new ItemConfiguration(null, new CleanSnapshotCollectorConfiguration(3, 3));

        /// <summary>
        /// Returns the table built once at type initialization, so all callers share one
        /// dictionary.
        /// </summary>
        protected static IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended> CommonServicesConfiguration => commonServicesConfiguration;

        /// <summary>
        /// Returns the name-keyed table unconverted. GetContainerServicesConfiguration is its only
        /// caller and converts the names for a specific container.
        /// </summary>
        private static IReadOnlyDictionary<string, ServiceConfigurationExtended> GetContainerServicesConfigurationByName()
        {
            return containerServicesConfiguration;
        }

        /// <summary>
        /// Exposes the name-keyed item table unconverted; GetItemServicesConfiguration turns it
        /// into OperationKey entries per item.
        /// </summary>
        protected static IReadOnlyDictionary<string, ServiceConfigurationExtended> ItemServicesConfiguration => itemServicesConfiguration;

        /// <summary>
        /// Hands out the single static instance; unlike the configuration properties above, this
        /// does not build a new object on each read.
        /// </summary>
        protected static DatabaseConfiguration DatabaseConfiguration => databaseConfiguration;
    }
}
