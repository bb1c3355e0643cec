/*
 * Starts and stops data discovery around two observers. Start starts the classification events
 * observer, then Setup builds a DataMatcherFactory with the log writer and starts the settings
 * events observer. Stop stops the events observer with true and disposes the settings observer.
 * The constructor only stores the injected readers, writer, subscription, configuration and
 * observers. The private accessor properties and their _Set methods read or replace those same
 * fields, so Start and Stop act on whatever the fields hold when they are called.
 */
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    public class DataDiscoveryService : IDataDiscoveryService
    {
        readonly IDataDiscoveryConfigurationReader _dataDiscoveryConfigurationReader;

        /// <summary>
        /// Not readonly, so DataDiscoveryServiceJobWorker_SettingsConfiguration_Set can replace the
        /// configuration after construction.
        /// </summary>
        DataDiscoveryConfiguration _settingsConfiguration;
        
        /// <summary>
        /// Replaceable through its _Set method; Start uses it without a null check, while Stop
        /// tolerates null.
        /// </summary>
        IDataClassificationEventsObserver _eventsObserver;
        
        IDataClassificationSettingsEventsObserver _settingsEventsObserver;
        
        IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> _dataDiscoveryCoreConfigurationReader;
        
        readonly IConfigurationSubscription _sitStatusSubscription;

        readonly IDdcSupportedMonitoringPlanItemTypes _supportedMonitoringPlanItemTypes;

        /// <summary>
        /// The cache version reader and writer are a replaceable pair, each with its own _Set
        /// method.
        /// </summary>
        IDataClassificationSettingsReader<DataClassificationVersion> _cacheVersionReader;

        IDataClassificationSettingsWriter<DataClassificationVersion> _cacheVersionWriter;

        readonly ILogWriter _logWriter;


        public DataDiscoveryService(IDataDiscoveryConfigurationReader dataDiscoveryConfigurationReader,
            IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> dataDiscoveryCoreConfigurationReader,
            IConfigurationSubscription sitStatusSubscription,
            IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes,
            IDataClassificationSettingsReader<DataClassificationVersion> cacheVersionReader,
            IDataClassificationSettingsWriter<DataClassificationVersion> cacheVersionWriter,
            ILogWriter logWriter,
            DataDiscoveryConfiguration settingsConfiguration,
            IDataClassificationEventsObserver eventsObserver,
            IDataClassificationSettingsEventsObserver settingsEventsObserver)
        {
            // The constructor does no null checks. A null events observer or settings observer
            // only fails later, when Start calls into it.
            _dataDiscoveryConfigurationReader = dataDiscoveryConfigurationReader;
            _settingsConfiguration = settingsConfiguration;
            _dataDiscoveryCoreConfigurationReader = dataDiscoveryCoreConfigurationReader;
            _sitStatusSubscription = sitStatusSubscription;
            _supportedMonitoringPlanItemTypes = supportedMonitoringPlanItemTypes;
            _cacheVersionReader = cacheVersionReader;
            _cacheVersionWriter = cacheVersionWriter;
            _logWriter = logWriter;
            _eventsObserver = eventsObserver;
            _settingsEventsObserver = settingsEventsObserver;
        }
        
        /// <summary>
        /// These accessors and setters go straight to the backing fields, with no locking or
        /// validation.
        /// </summary>
        IDataDiscoveryConfigurationReader DataDiscoveryServiceJobWorker_DataDiscoveryConfigurationReader => _dataDiscoveryConfigurationReader;
        DataDiscoveryConfiguration DataDiscoveryServiceJobWorker_SettingsConfiguration => _settingsConfiguration;
        void DataDiscoveryServiceJobWorker_SettingsConfiguration_Set(DataDiscoveryConfiguration x) { _settingsConfiguration = x; }
        IDataClassificationEventsObserver DataDiscoveryServiceJobWorker_EventsObserver => _eventsObserver;
        void DataDiscoveryServiceJobWorker_EventsObserver_Set(IDataClassificationEventsObserver x) { _eventsObserver = x; }
        IDataClassificationSettingsEventsObserver DataDiscoveryServiceJobWorker_SettingsEventsObserver => _settingsEventsObserver;
        void DataDiscoveryServiceJobWorker_SettingsEventsObserver_Set(IDataClassificationSettingsEventsObserver x) { _settingsEventsObserver = x; }
        IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> DataDiscoveryServiceJobWorker_DataDiscoveryCoreConfigurationReader => _dataDiscoveryCoreConfigurationReader;
        void DataDiscoveryServiceJobWorker_DataDiscoveryCoreConfigurationReader_Set(IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> x) { _dataDiscoveryCoreConfigurationReader = x; }
        IConfigurationSubscription DataDiscoveryServiceJobWorker_SitStatusSubscription => _sitStatusSubscription;
        IDdcSupportedMonitoringPlanItemTypes DataDiscoveryServiceJobWorker_SupportedMonitoringPlanItemTypes => _supportedMonitoringPlanItemTypes;
        IDataClassificationSettingsReader<DataClassificationVersion> DataDiscoveryServiceJobWorker_CacheVersionReader => _cacheVersionReader;
        void DataDiscoveryServiceJobWorker_CacheVersionReader_Set(IDataClassificationSettingsReader<DataClassificationVersion> x) { _cacheVersionReader = x; }
        IDataClassificationSettingsWriter<DataClassificationVersion> DataDiscoveryServiceJobWorker_CacheVersionWriter => _cacheVersionWriter;
        void DataDiscoveryServiceJobWorker_CacheVersionWriter_Set(IDataClassificationSettingsWriter<DataClassificationVersion> x) { _cacheVersionWriter = x; }
        ILogWriter DataDiscoveryServiceJobWorker_LogWriter => _logWriter;

        public void Start()
        {
            // The events observer starts first. A null observer throws here, before Setup builds
            // the matcher factory or starts the settings observer.
            DataDiscoveryServiceJobWorker_EventsObserver.Start();
            
            Setup();
        }
        public void Stop()
        {
            // The null-conditional calls let Stop run even if an observer field was never set or
            // was cleared through its setter.
            DataDiscoveryServiceJobWorker_EventsObserver?.Stop(true);
            
            // The settings observer is disposed rather than stopped, so this instance is not set
            // up for a second Start.
            DataDiscoveryServiceJobWorker_SettingsEventsObserver?.Dispose();
        }
        void Setup()
        {
            // The reference is not kept, so only the work done while the factory is being
            // constructed has any effect here.
            new DataMatcherFactory(DataDiscoveryServiceJobWorker_LogWriter);
            
            // The settings observer starts last, after the events observer and the matcher
            // factory.
            DataDiscoveryServiceJobWorker_SettingsEventsObserver.Start();
        }
    }
}
