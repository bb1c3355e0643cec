/*
 * Holds one scope item's settings and the loggers built from them. Each is created on first access
 * and then cached. Logger needs Configuration for the short-term archive path and needs
 * EventLogger, which also reads Configuration. So the first Logger read can trigger loading the
 * settings through AzureAdConfigurationProvider.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.O365.AzureAdResources;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class AzureAdWorkflowConfiguration
    {
        private AzureAdSettings _configuration;
        private ILogger _logger;
        private ICollectorEventLogger _eventLogger;
        private Guid _configurationServerUid;
        private Guid _containerId;

        /// <summary>
        /// The first argument is stored as the configuration server id. The second is stored in
        /// _containerId, which is then used as the scope item id for loading settings and building
        /// the logger.
        /// </summary>
        public AzureAdWorkflowConfiguration(Guid containerId, Guid scopeItemId)
        {
            SetConfigurationServerUid(containerId);
            SetContainerId(scopeItemId);
        }

        private Guid GetConfigurationServerUid()
        {
            return _configurationServerUid;
        }

        private void SetConfigurationServerUid(Guid value)
        {
            _configurationServerUid = value;
        }

        /// <summary>
        /// Returns _containerId, which holds the constructor's scopeItemId argument.
        /// </summary>
        private Guid GetScopeItemId()
        {
            return _containerId;
        }

        private void SetContainerId(Guid value)
        {
            _containerId = value;
        }

        public AzureAdSettings Configuration
        {
            get
            {
                if (_configuration == null)
                {
                    // The "B" format writes the GUID in braces. It is used only for the trace
                    // message.
                    var containerIdText = _containerId.ToString("B");
                    Trace.TraceInformation(@"Loading configuration for scope item id: '{0}'", new object[] { containerIdText });
                    var provider = new AzureAdConfigurationProvider(GetConfigurationServerUid(), GetScopeItemId());
                    // If GetConfiguration throws, the field stays null and the next read tries the
                    // load again.
                    _configuration = provider.GetConfiguration();
                }
                return _configuration;
            }
        }

        public virtual ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    // Building the logger needs the archive path from Configuration and needs
                    // EventLogger, so the first call here may load the settings first.
                    _logger = AzureAdLoggerBuilder.CreateRealTimeLogger(GetScopeItemId(), Configuration.CommonSettings.AuditArchive.ShortTermArchivePath, EventLogger);
                }
                return _logger;
            }
        }

        protected virtual ICollectorEventLogger EventLogger
        {
            get
            {
                if (_eventLogger == null)
                {
                    // Uses the audit system container name and the collector event source. The two
                    // filter methods are passed as delegates, not called here. Subclasses can
                    // override this property to supply a different event logger.
                    _eventLogger = new CollectorEventLogger(Configuration.AuditSystemSettings.ContainerName, CollectorResources.EventSource, SystemRecordFilter.FilterMessageText, SystemHealthEventFilter.Filter);
                }
                return _eventLogger;
            }
        }
    }
}
