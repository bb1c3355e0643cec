/*
 * Holds the container and scope item ids and builds the objects derived from them lazily, on first
 * property access. Configuration is loaded from NombaOnlineConfigurationProvider. EventLogger uses
 * the configured container name. Logger uses the scope id, the archive path and EventLogger, so
 * the first Logger read loads Configuration and creates EventLogger before it. Each object is then
 * cached and returned unchanged on later reads.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.MailboxAudit.ConfigurationServerHelpers;

namespace Ellavan.O365.MailboxAudit
{
    public class MailboxAuditWorkflowConfiguration
    {
        private NombaOnlineSettings _configuration;
        private ILogger _logger;
        private ICollectorEventLogger _eventLogger;
        private Guid _containerId;
        private Guid _scopeItemId;

        public MailboxAuditWorkflowConfiguration(Guid containerId, Guid scopeItemId)
        {
            SetContainerId(containerId);
            SetScopeItemId(scopeItemId);
        }

        public Guid ContainerId => _containerId;

        private void SetContainerId(Guid value)
        {
            _containerId = value;
        }

        public Guid ScopeItemId => _scopeItemId;

        private void SetScopeItemId(Guid value)
        {
            _scopeItemId = value;
        }

        public NombaOnlineSettings Configuration
        {
            get
            {
                // Only a null field triggers a load; if GetConfiguration returns null, the next
                // read queries the provider again.
                if (_configuration == null)
                {
                    Trace.TraceInformation("Load monitored data items configuration from SQL configuration server for scope {0} ",
                        ScopeItemId.ToString("D"));
                    var builder = new NombaOnlineConfigurationProvider(ContainerId,
                        ScopeItemId);
                    _configuration = builder.GetConfiguration();
                }
                return _configuration;
            }
        }

        public ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = MailboxAuditLoggerBuilder.CreateRealTimeLogger(ScopeItemId, Configuration.CommonSettings.AuditArchive.ShortTermArchivePath, EventLogger);
                }
                return _logger;
            }
        }


        public ICollectorEventLogger EventLogger
        {
            get
            {
                if (_eventLogger == null)
                {
                    // The message-text and health-event filters are passed to the event logger to
                    // filter what it records.
                    _eventLogger = new CollectorEventLogger(Configuration.AuditSystemSettings.ContainerName, ExchangeOnlineResources.CollectorResources.EventSource,
                        SystemRecordFilter.FilterMessageText, SystemHealthEventFilter.Filter);
                }
                return _eventLogger;
            }
        }
    }
}
