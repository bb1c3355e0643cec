using System;
using System.Xml.Serialization;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// XML-serialized settings for the cloud directory audit collector. A new instance holds the
    /// defaults, so any element missing from the settings file keeps the value set here.
    /// </summary>
    public class AzureAdCollectorSettings
    {
        /// <summary>
        /// 30 * 60 = 1800 seconds, so a duplicate arriving within 30 minutes replaces the queued
        /// item.
        /// </summary>
        private int _pocketLifeTimeSeconds = 30 * 60;
        /// <summary>
        /// Left at zero, so retries of a retrieval are not delayed unless the settings file sets a
        /// value.
        /// </summary>
        private int _diffQueryDelaySeconds;
        /// <summary>
        /// 1800 seconds: the first retrieval attempt waits 30 minutes.
        /// </summary>
        private int _diffQueryDelayAfterSeconds = 30 * 60;
        /// <summary>
        /// Defaults to 10 when the settings file has no value.
        /// </summary>
        private int _servicePointManagerConnectionLimit = 10;
        private bool _disableValidation;
        private bool _useGraphApiProcessing;
        /// <summary>
        /// The retention, Graph connection and diff-query settings start at their defaults; the other
        /// nested settings objects stay null unless the settings file supplies them.
        /// </summary>
        private AuditLogCollectorSettings _auditLogCollectorSettings;
        private bool _disableManagedAPILogons;
        private bool _disableGraphApiLogons;
        private bool _filterSuccessfulDcaLogons;
        private bool _usePublisherIdentifierFeatureManagementApi;
        private bool _exchangeAuditEnabled;
        private RetentionSettings _retentionSettings = new RetentionSettings();
        private GraphApiConnectionSettings _graphApiConnectionSettings = GraphApiConnectionSettings.Default();
        private DiffQueryCollectorSettings _diffQueryCollectorSettings = new DiffQueryCollectorSettings();
        private EventsCollectorSettings _eventsCollectorSettings;

        /// <summary>
        /// Duration, in seconds, during which an item is kept in the queue to be overwritten by a duplicate one. Default value: 30 * 60 (30 minutes)
        /// </summary>
        public int PocketLifeTimeSeconds { get => _pocketLifeTimeSeconds; set => _pocketLifeTimeSeconds = value; }

        /// <summary>
        /// Duration, in seconds, during which an item is kept in the queue to be overwritten by a duplicate one. Default value: 30 * 60 (30 minutes)
        /// </summary>
        [XmlIgnore]
        public TimeSpan PocketLifeTime => TimeSpan.FromSeconds(PocketLifeTimeSeconds);

        /// <summary>
        /// Duration, in seconds, between attempts to retrieve item. Default value: 0 seconds.
        /// </summary>
        public int DiffQueryDelaySeconds { get => _diffQueryDelaySeconds; set => _diffQueryDelaySeconds = value; }

        /// <summary>
        /// Duration, in seconds, between attempts to retrieve item. Default value: 0 seconds.
        /// </summary>
        [XmlIgnore]
        public TimeSpan DiffQueryDelay => TimeSpan.FromSeconds(DiffQueryDelaySeconds);

        /// <summary>
        /// The duration, in seconds, after which the first attempt to retrieve item is done. Default value: 30 * 60 (30 minutes)
        /// </summary>
        public int DiffQueryDelayAfterSeconds { get => _diffQueryDelayAfterSeconds; set => _diffQueryDelayAfterSeconds = value; }

        /// <summary>
        /// The duration, in seconds, after which the first attempt to retrieve item is done. Default value: 30 * 60 (30 minutes)
        /// </summary>
        [XmlIgnore]
        public TimeSpan DiffQueryDelayAfter => TimeSpan.FromSeconds(DiffQueryDelayAfterSeconds);

        /// <summary>
        /// Serialized as a plain int. Only the int seconds properties above are written to XML,
        /// because their TimeSpan views are marked XmlIgnore.
        /// </summary>
        public int ServicePointManagerConnectionLimit { get => _servicePointManagerConnectionLimit; set => _servicePointManagerConnectionLimit = value; }

        public bool DisableValidation { get => _disableValidation; set => _disableValidation = value; }
        public bool UseMsGraphApiAzureAdCollector { get => _useGraphApiProcessing; set => _useGraphApiProcessing = value; }
        public AuditLogCollectorSettings AuditLogCollectorSettings { get => _auditLogCollectorSettings; set => _auditLogCollectorSettings = value; }
        public bool DisableManagedAPILogons { get => _disableManagedAPILogons; set => _disableManagedAPILogons = value; }
        public bool DisableGraphApiLogons { get => _disableGraphApiLogons; set => _disableGraphApiLogons = value; }
        public bool FilterSuccessfulDcaLogons { get => _filterSuccessfulDcaLogons; set => _filterSuccessfulDcaLogons = value; }
        public bool UsePublisherIdentifierFeatureManagementApi { get => _usePublisherIdentifierFeatureManagementApi; set => _usePublisherIdentifierFeatureManagementApi = value; }
        public bool ExchangeAuditEnabled { get => _exchangeAuditEnabled; set => _exchangeAuditEnabled = value; }
        public RetentionSettings RetentionSettings { get => _retentionSettings; set => _retentionSettings = value; }
        /// <summary>
        /// Used by the load and save trace messages, so every setting listed here shows up in the
        /// logs.
        /// </summary>
        public override string ToString()
        {
            return $"PocketLifeTimeSeconds: {PocketLifeTimeSeconds}, " +
                $"DiffQueryDelaySeconds: {DiffQueryDelaySeconds}, " +
                $"ServicePointManagerConnectionLimit: {ServicePointManagerConnectionLimit}, " +
                $"DisableGraphApiLogons: {DisableGraphApiLogons}, " +
                $"DisableManagedAPILogons: {DisableManagedAPILogons}, " +
                $"DisableValidation: {DisableValidation}, " +
                $"UseMsGraphApiAzureAdCollector: {UseMsGraphApiAzureAdCollector}, " +
                $"AuditLogCollectorSettings: {AuditLogCollectorSettings}, " +
                $"FilterSuccessfulDcaLogons: {FilterSuccessfulDcaLogons}, " +
                $"UsePublisherIdentifierFeatureManagementApi: {UsePublisherIdentifierFeatureManagementApi}, " +
                $"ExchangeAuditEnabled: {ExchangeAuditEnabled}";
        }

        public GraphApiConnectionSettings GraphApiConnectionSettings { get => _graphApiConnectionSettings; set => _graphApiConnectionSettings = value; }
        public DiffQueryCollectorSettings DiffQueryCollectorSettings { get => _diffQueryCollectorSettings; set => _diffQueryCollectorSettings = value; }
        public EventsCollectorSettings EventsCollectorSettings { get => _eventsCollectorSettings; set => _eventsCollectorSettings = value; }
        /// <summary>
        /// Returns the same defaults as the parameterless constructor.
        /// </summary>
        public static AzureAdCollectorSettings Default()
        {
            return new AzureAdCollectorSettings();
        }
    }
}
