/*
 * Holds the settings for one managed object: its main configuration, read from the managed object
 * node, plus sets read from separate files named in Parameters (excluded locations, accounts and
 * event log ids, site collection patterns, user agent patterns, an AIC rights map, request modes
 * and tenants info). The main constructor loads all of them at once, in an order where the account
 * is read last from the already loaded configuration. Configuration and TenantsInfo also load on
 * first access if they are still null. UpdateConfiguration reloads the loaded members it checks,
 * TenantsInfo can be written back to its JSON file, and Lock and Unlock are passed to an injected
 * lock policy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Common.Logging;
using Ellavan.O365.Spa.Core.Configurations.AIC;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.UserAgent;

namespace Ellavan.O365.Spa.Core.Configurations
{
    public partial class ManagedObjectConfiguration : IManagedObjectConfiguration, ILockPolicy
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Inputs for every load: the node that holds the main configuration, the account passed to
        /// the configuration loader, one file name per file-based set, and the encoding used for
        /// the tenants JSON file.
        /// </summary>
        public struct Parameters
        {
            /// <summary>
            /// Must be set before the main configuration is loaded; LoadConfiguration throws
            /// InvalidOperationException when it is null.
            /// </summary>
            public IManagedObjectNode ManagedObjectNode { get; set; }

            /// <summary>
            /// Passed to ConfigurationHelper.Load; the _account field comes from the loaded
            /// configuration, not from this string.
            /// </summary>
            public string Account { get; set; }
            public string ExcludedItemLocationsFileName { get; set; }
            public string SpSourcePatternsFileName { get; set; }
            public string ExcludedSitItemLocationsFileName { get; set; }
            public string ExcludedSitSiteCollectionsFileName { get; set; }
            public string ExcludedAicSiteCollectionsFileName { get; set; }
            public string IncludedSitSiteCollectionsFileName { get; set; }
            public string IncludedSitSharingLinkContentTypesFileName { get; set; }
            public string ExcludedViewItemLocationsFileName { get; set; }
            public string ExcludedAccountsFileName { get; set; }
            public string ExcludedEventLogFileName { get; set; }
            public string UserAgentPatternsFileName { get; set; }
            public string AicRightsMapFileName { get; set; }
            public string ScRequestModeFileName { get; set; }
            public string TenantsFileName { get; set; }
            public Encoding Encoding { get; set; }
        }

        /// <summary>
        /// Parameters is a struct, so this readonly field keeps the values it was given at
        /// construction, and the Load methods read their file names from it.
        /// </summary>
        public readonly Parameters ConfigParameters;
        /// <summary>
        /// Receives the Lock and Unlock calls made on this object, so callers that see it as an
        /// ILockPolicy share the injected policy.
        /// </summary>
        private readonly ILockPolicy _lock;
        /// <summary>
        /// Main configuration built from the managed object node; the Configuration getter loads it
        /// when it is null.
        /// </summary>
        private Ellavan.O365.Spa.Core.Configurations.Interfaces.Configuration _config;
        private HashSet<string> _SiteCollectionPatterns;
        private HashSet<string> _excludedSitItemLocations;
        private HashSet<string> _excludedSitSiteCollections;
        private HashSet<string> _excludedAicSiteCollections;
        private HashSet<string> _excludedItemLocations;
        private HashSet<string> _excludedViewItemLocations;
        private HashSet<string> _excludedAccounts;
        /// <summary>
        /// Filled once in the constructor; UpdateConfiguration does not reload it.
        /// </summary>
        private List<ScRequestMode> _scRequestModes;
        private HashSet<int> _excludedEventLogIds;
        private HashSet<UserAgentApplicationPattern> _userAgentPatterns;
        /// <summary>
        /// Maps each AicRightsMappingSource to its set of strings, as read by AicRightsMapReader.
        /// </summary>
        private Dictionary<AicRightsMappingSource, HashSet<string>> _aicRightsMap;
        private TenantsInfo _tenantsInfo;
        /// <summary>
        /// Taken from _config.Account, so it follows whichever configuration object is current when
        /// LoadAccount runs.
        /// </summary>
        private Ellavan.Spa.Common.Account _account;
        /// <summary>
        /// Read by LoadValue; the constructor sets it to false.
        /// </summary>
        private readonly bool _managedObjectIsInvalid;
        private HashSet<string> _includedSitSiteCollections;
        private HashSet<string> _includedSitSharingLinkContentTypes;

        /// <summary>
        /// When managedObjectIsInvalid is true, no file or node is read and every field starts as
        /// null. Configuration and TenantsInfo then load on first access. The other sets stay null
        /// until they are assigned, because UpdateConfiguration only refreshes sets that are
        /// already loaded.
        /// </summary>
        /// <summary>Everything is read at once (ManagedObjectConfigurationFactory.CreateConfiguration).</summary>
        internal ManagedObjectConfiguration(Parameters parameters, ILockPolicy lockPolicy)
            : this(parameters, lockPolicy, false)
        {
        }

        internal ManagedObjectConfiguration(Parameters parameters, ILockPolicy lockPolicy, bool managedObjectIsInvalid)
        {
            ConfigParameters = parameters;
            _lock = lockPolicy;

            // The configuration is loaded first, so LoadAccount at the end of this list reuses it
            // instead of building a second one.
            _config = managedObjectIsInvalid ? null : LoadConfiguration();
            _excludedItemLocations = managedObjectIsInvalid ? null : LoadExcludedItemLocations();
            _SiteCollectionPatterns = managedObjectIsInvalid ? null : LoadSiteCollectionPatterns();
            _excludedViewItemLocations = managedObjectIsInvalid ? null : LoadExcludedViewItemLocations();
            _excludedAccounts = managedObjectIsInvalid ? null : LoadExcludedAccounts();
            _scRequestModes = managedObjectIsInvalid ? null : LoadScRequestModes();
            _excludedEventLogIds = managedObjectIsInvalid ? null : LoadExcludedEventLogIds();
            _excludedSitItemLocations = managedObjectIsInvalid ? null : LoadExcludedSitItemLocations();
            _excludedSitSiteCollections = managedObjectIsInvalid ? null : LoadExcludedSitSiteCollections();
            _excludedAicSiteCollections = managedObjectIsInvalid ? null : LoadExcludedAicSiteCollections();
            _includedSitSiteCollections = managedObjectIsInvalid ? null : LoadIncludedSitSiteCollections();
            _includedSitSharingLinkContentTypes = managedObjectIsInvalid ? null : LoadIncludedSitSharingLinkContentTypes();
            _userAgentPatterns = managedObjectIsInvalid ? null : LoadUserAgentPatterns();
            _aicRightsMap = managedObjectIsInvalid ? null : LoadAicRightsMap();
            _tenantsInfo = managedObjectIsInvalid ? null : LoadTenantsInfo();
            // Runs last and depends on _config; when managedObjectIsInvalid is true both stay
            // null.
            _account = managedObjectIsInvalid ? null : LoadAccount();

            _managedObjectIsInvalid = false;
        }

        /// <summary>
        /// Calls go straight to the injected policy, and each Lock should be paired with an Unlock
        /// on the same object.
        /// </summary>
        public void Lock()
        {
            _lock.Lock();
        }

        public void Unlock()
        {
            _lock.Unlock();
        }

        public Ellavan.O365.Spa.Core.Configurations.Interfaces.Configuration Configuration
        {
            // Loads on first access and caches the result; if the load returns null, the next
            // access tries again.
            get { return _config ?? (_config = LoadConfiguration()); }
        }

        /// <summary>
        /// Reloads only the members that are non-null, so anything never loaded stays null. Request
        /// modes, the included SIT sets and tenants info are not reloaded here.
        /// </summary>
        public void UpdateConfiguration()
        {
            Log.Trace("UpdateConfiguration");

            // The configuration is refreshed before the account further down, so LoadAccount reads
            // the account from the new configuration.
            if (null != _config)
                _config = LoadConfiguration();

            if (null != _excludedItemLocations)
                _excludedItemLocations = LoadExcludedItemLocations();

            if (null != _SiteCollectionPatterns)
                _SiteCollectionPatterns = LoadSiteCollectionPatterns();

            if (null != _excludedViewItemLocations)
                _excludedViewItemLocations = LoadExcludedViewItemLocations();

            if (null != _excludedAccounts)
                _excludedAccounts = LoadExcludedAccounts();

            if (null != _excludedEventLogIds)
                _excludedEventLogIds = LoadExcludedEventLogIds();

            if (null != _excludedSitItemLocations)
                _excludedSitItemLocations = LoadExcludedSitItemLocations();

            if (null != _excludedSitSiteCollections)
                _excludedSitSiteCollections = LoadExcludedSitSiteCollections();

            if (null != _excludedAicSiteCollections)
                _excludedAicSiteCollections = LoadExcludedAicSiteCollections();

            if (null != _userAgentPatterns)
                _userAgentPatterns = LoadUserAgentPatterns();

            if (null != _account)
                _account = LoadAccount();

            if (null != _aicRightsMap)
                _aicRightsMap = LoadAicRightsMap();
        }

        #region Tenants

        public TenantsInfo TenantsInfo
        {
            // Lazy like Configuration: the JSON file is read the first time this is read while the
            // field is null.
            get { return _tenantsInfo ?? (_tenantsInfo = LoadTenantsInfo()); }
            set
            {
                // A null value is rejected before anything is written, so the file and the cached
                // value stay unchanged.
                if (null == value)
                    throw new ArgumentNullException(nameof(value));

                Log.DebugFormat(CultureInfo.InvariantCulture,
                    "Saving modified tenants info: '{0}'", ConfigParameters.TenantsFileName);

                var info = value;
                Parameters parameters = ConfigParameters;
                // The file is written first and the cache is updated afterwards; if SaveTenants
                // throws, _tenantsInfo keeps its previous value.
                SaveTenants(info, parameters.TenantsFileName, parameters.Encoding);

                _tenantsInfo = value;
            }
        }

        #endregion

        /// <summary>
        /// Checks through the factory that the files named in ConfigParameters exist; nothing is
        /// reloaded.
        /// </summary>
        public void ValidateConfiguration()
        {
            ValidateConfiguration(ConfigParameters);
        }

        private static void ValidateConfiguration(Parameters parameters)
        {
            ManagedObjectConfigurationFactory.EnsureFilesExist(parameters);
        }

        private TenantsInfo LoadTenantsInfo()
        {
            Parameters configParameters = ConfigParameters;
            string fileName = configParameters.TenantsFileName;
            // Deserializes the tenants file as JSON with the encoding from Parameters, the same
            // one SaveTenants writes with.
            TenantsInfo tenantsInfo = ManagedObjectConfigurationHelper.LoadJsonConfiguration<TenantsInfo>(fileName, configParameters.Encoding);
            return tenantsInfo;
        }

        /// <summary>
        /// Writes info as JSON to fileName; the TenantsInfo setter passes the same file name and
        /// encoding that LoadTenantsInfo reads.
        /// </summary>
        internal static void SaveTenants(TenantsInfo info, string fileName, Encoding encoding)
        {
            ManagedObjectConfigurationHelper.SaveJsonConfiguration(fileName, info, encoding);
        }

        private HashSet<int> LoadExcludedEventLogIds()
        {
            return ManagedObjectConfigurationHelper.LoadExcludedEventLogId(ConfigParameters.ExcludedEventLogFileName);
        }

        private HashSet<string> LoadExcludedAccounts()
        {
            return ManagedObjectConfigurationHelper.LoadExcludedAccounts(ConfigParameters.ExcludedAccountsFileName);
        }

        private HashSet<string> LoadExcludedViewItemLocations()
        {
            return ManagedObjectConfigurationHelper.LoadExcludedViewItemLocations(ConfigParameters.ExcludedViewItemLocationsFileName);
        }

        private HashSet<string> LoadExcludedItemLocations()
        {
            return ManagedObjectConfigurationHelper.LoadExcludedItemLocations(ConfigParameters.ExcludedItemLocationsFileName);
        }

        private HashSet<string> LoadSiteCollectionPatterns()
        {
            return ManagedObjectConfigurationHelper.LoadSiteCollectionPatterns(ConfigParameters.SpSourcePatternsFileName);
        }

        private HashSet<string> LoadExcludedSitItemLocations()
        {
            return ManagedObjectConfigurationHelper.LoadExcludedSitItemLocations(ConfigParameters.ExcludedSitItemLocationsFileName);
        }

        private HashSet<string> LoadExcludedSitSiteCollections()
        {
            return ManagedObjectConfigurationHelper.LoadExcludedSitSiteCollections(ConfigParameters.ExcludedSitSiteCollectionsFileName);
        }

        private HashSet<string> LoadExcludedAicSiteCollections()
        {
            return ManagedObjectConfigurationHelper.LoadExcludedAicSiteCollections(ConfigParameters.ExcludedAicSiteCollectionsFileName);
        }

        private List<ScRequestMode> LoadScRequestModes()
        {
            // Each string from the file goes through ScRequestMode.TryConvertFromString; a string
            // that fails to convert becomes null instead of throwing inside the converter.
            return ManagedObjectConfigurationHelper.LoadScRequestModeSet
                (
                 ConfigParameters.ScRequestModeFileName,
                 new ConverterFunction<string, ScRequestMode>(x => ScRequestMode.TryConvertFromString(x, out var mode) ? mode : null)
                );
        }

        private HashSet<UserAgentApplicationPattern> LoadUserAgentPatterns()
        {
            // A new PatternToRegExConverter is made on each load and handed to the helper that
            // builds the user agent patterns.
            return ManagedObjectConfigurationHelper.LoadUserAgentPatterns(ConfigParameters.UserAgentPatternsFileName, new PatternToRegExConverter());
        }

        private Dictionary<AicRightsMappingSource, HashSet<string>> LoadAicRightsMap()
        {
            // Read by AicRightsMapReader rather than ManagedObjectConfigurationHelper; the result
            // replaces the whole map.
            return AicRightsMapReader.ReadAicRightsMap(ConfigParameters.AicRightsMapFileName);
        }

        private HashSet<string> LoadIncludedSitSiteCollections()
        {
            // Logs the file name before reading, so a failure in the helper can be traced to the
            // file.
            Log.DebugFormat(CultureInfo.InvariantCulture,
                "Loading patterns for necessary SIT site collections for Sharing indexation from '{0}'",
                ConfigParameters.IncludedSitSiteCollectionsFileName);
            Parameters parameters = ConfigParameters;
            HashSet<string> result = ManagedObjectConfigurationHelper.LoadIncludedSitSiteCollections(parameters.IncludedSitSiteCollectionsFileName);
            return result;
        }

        private HashSet<string> LoadIncludedSitSharingLinkContentTypes()
        {
            Log.DebugFormat(CultureInfo.InvariantCulture,
                "Loading patterns indicating content types for necessary folders, which contain sharing links from '{0}'",
                ConfigParameters.IncludedSitSharingLinkContentTypesFileName);
            Parameters parameters = ConfigParameters;
            HashSet<string> result = ManagedObjectConfigurationHelper.LoadIncludedSitSharingLinkContentTypes(parameters.IncludedSitSharingLinkContentTypesFileName);
            return result;
        }

        /// <summary>
        /// Returns the account rather than storing it; the constructor and UpdateConfiguration
        /// assign the result to _account.
        /// </summary>
        private Ellavan.Spa.Common.Account LoadAccount()
        {
            Log.DebugFormat(CultureInfo.InvariantCulture, "Assigning account");

            // Builds the configuration when it is not loaded yet, which also leaves _config set as
            // a side effect.
            if (null == _config)
                _config = LoadConfiguration();

            return _config.Account;
        }

        private Ellavan.O365.Spa.Core.Configurations.Interfaces.Configuration LoadConfiguration()
        {
            Ellavan.O365.Spa.Core.Configurations.Interfaces.Configuration configuration;

            Parameters parameters = ConfigParameters;
            // Checked before the log call below, which reads ManagedObjectName from the same node.
            if (null == parameters.ManagedObjectNode)
                throw new InvalidOperationException("Managed Object Node is missing");

            Log.DebugFormat(CultureInfo.InvariantCulture,
                            "Using configuration owner account '{0}'",
                            ConfigParameters.ManagedObjectNode.ManagedObjectName);

            // The synchronization period and wait timeout start at the ServiceConfiguration
            // defaults before the node is read, so a value the loader does not set keeps its
            // default.
            configuration = new Ellavan.O365.Spa.Core.Configurations.Interfaces.Configuration
                                {
                                    SynchronizeTimePeriod = ServiceConfiguration.DefaultSynchronizationTaskPeriod,
                                    SynchronizationTaskWaitTimeout = ServiceConfiguration.DefaultSynchronizationTaskWaitTimeout
                                };
            {
                LoadConfiguration(configuration);
            }

            return configuration;
        }

        private void LoadConfiguration(Ellavan.O365.Spa.Core.Configurations.Interfaces.Configuration config)
        {
            Parameters parameters = ConfigParameters;
            // The node is wrapped for the duration of the load only; the using block disposes the
            // wrapper once ConfigurationHelper.Load returns or throws.
            using (var node = new ManagedObjectNode2(parameters.ManagedObjectNode.GetNode(), isAttached: true))
            {
                var loader = new ConfigurationHelper();
                // Fills config in place from the node, passing the account from Parameters and
                // itemsRequired set to true.
                loader.Load(node, config, parameters.Account, itemsRequired: true);
            }
        }

        /// <summary>
        /// Calls load when value is null or when _managedObjectIsInvalid is false, stores the
        /// result in the ref argument and returns it; otherwise it returns the current value
        /// unchanged.
        /// </summary>
        private T LoadValue<T>(ref T value, Func<T> load) where T : class
        {
            if (null == value || !_managedObjectIsInvalid)
                value = load();

            return value;
        }
    }
}
