/*
 * Holds a workflow's container and scope item ids and lazily builds the settings, event logger and
 * real-time logger from them on first access, caching each in a field. Logger needs the
 * configuration's short-term archive path and the event logger, and the event logger needs the
 * container name. The first read of Logger therefore loads the configuration, then the event
 * logger, then the logger itself.
 */
namespace Ellavan.O365.ExchangeOnline
{
    using System;
    using System.Diagnostics;
    using Ellavan.Auditing.Services.EllaVanEventLog;
    using Ellavan.Auditing.Services.EllavanLogging;
    using Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers;
    using Ellavan.O365.ExchangeOnlineResources;

    public class ExchangeOnlineWorkflowConfiguration
    {
        private ExchangeOnlineSettings configuration;
        private ILogger logger;
        private ICollectorEventLogger eventLogger;
        private Guid containerId;
        private Guid scopeItemId;

        /// <summary>
        /// The ids are fixed at construction and select what the configuration provider loads.
        /// </summary>
        public ExchangeOnlineWorkflowConfiguration(Guid containerId, Guid scopeItemId)
        {
            SetContainerId(containerId);
            SetScopeItemId(scopeItemId);
        }
        public Guid ContainerId
        {
            get { return containerId; }
        }

        private void SetContainerId(Guid value)
        {
            containerId = value;
        }

        public Guid ScopeItemId
        {
            get { return scopeItemId; }
        }

        private void SetScopeItemId(Guid value)
        {
            scopeItemId = value;
        }

        public ExchangeOnlineSettings Configuration
        {
            get
            {
                // The provider is queried once; if GetConfiguration returns null, the next read
                // queries it again.
                if (configuration == null)
                {
                    Trace.TraceInformation(
                        "Reading configuration from configuration provider for scope item configuration {0}", ScopeItemId);

                    var configurationProvider = new ExchangeOnlineConfigurationProvider(ContainerId, ScopeItemId);

                    configuration = configurationProvider.GetConfiguration();
                }

                return configuration;
            }
        }

        public ILogger Logger
        {
            get
            {
                if (logger == null)
                {
                    // The event logger becomes the second destination of the composite logger.
                    logger = ExchangeOnlineLoggerBuilder.CreateRealTimeLogger(
                        ScopeItemId, Configuration.CommonSettings.AuditArchive.ShortTermArchivePath, this.EventLogger);
                }

                return logger;
            }
        }

        protected ICollectorEventLogger EventLogger
        {
            get
            {
                // The container name comes from the audit system settings, so this also triggers
                // configuration loading.
                if (eventLogger == null)
                {
                    eventLogger = new CollectorEventLogger(
                        Configuration.AuditSystemSettings.ContainerName,
                        CollectorResources.EventSource,
                        SystemRecordFilter.FilterMessageText,
                        SystemHealthEventFilter.Filter);
                }

                return eventLogger;
            }
        }
    }
}
