/*
 * Base class for workflows that collect Exchange Online and hybrid mailbox audit data for one
 * container. It finds the container's status directory before the base class is constructed. For
 * each scope it creates a process-running component, but only when the NombA Online component is
 * enabled. The enabled flag is read once and cached. An event logger is created on first use and
 * records errors and warnings, while start and stop produce no records.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers;
using Ellavan.O365.ExchangeOnlineResources;
using Ellavan.O365.MailboxAudit.ConfigurationServerHelpers;

namespace Ellavan.O365.MailboxAudit
{
    /// <summary>
    /// Implements <see cref="ContainerWorkflow"/>.
    /// Provides abstract class for collection Exchange Online and Exchange Hybrid audit data.
    /// </summary>
    public abstract class MailboxAuditContainerWorkflow : StatusContainerWokflow
    {
        private bool? _nombaOnlineEnabled;

        private ICollectorEventLogger _eventLogger;
        private readonly TimeSpan _waitTimeout;
        private readonly string _arguments;

        /// <summary>
        /// The wait timeout and the optional arguments are passed unchanged to every scope
        /// component this workflow creates.
        /// </summary>
        protected MailboxAuditContainerWorkflow(Guid containerId, string subsystemName, TimeSpan waitTimeout, string arguments = null)
            : base(containerId, NombaOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid, subsystemName, GetStatusDirectoryPath(containerId), waitTimeout)
        {
            this._waitTimeout = waitTimeout;
            this._arguments = arguments;
        }

        /// <summary>
        /// This is static because it is evaluated inside the base constructor call, before any
        /// instance state exists. It loads the common container configuration and builds the status
        /// path from that configuration's short-term archive path.
        /// </summary>
        private static string GetStatusDirectoryPath(Guid containerId)
        {
            var commonContainerConfiguration = new CommonContainerConfigurationProvider(containerId, ExchangeOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid).GetConfiguration();
            RepositoryPathManager repositoryPathManager = new RepositoryPathManager(containerId, commonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
            return repositoryPathManager.GetStatusDirectoryPath();
        }

        /// <summary>
        /// Determines whether <see cref="NombaOnlineEnabled">NombA Online</see> component is enabled.
        /// </summary>
        public bool NombaOnlineEnabled
        {
            // The first read runs the updater to fill a settings object and caches its Enabled
            // flag. Later reads return the cached value, so a settings change is not seen for the
            // life of this instance.
            get
            {
                if (!_nombaOnlineEnabled.HasValue)
                {
                    var auditSystemSettings = new NombaOnlineAuditSystemSettings();
                    var auditSystemUpdater = new NombaOnlineAuditSystemUpdater(ContainerId);
                    auditSystemUpdater.UpdateNombaAuditSystem(auditSystemSettings);

                    _nombaOnlineEnabled = auditSystemSettings.Enabled;
                }
                return _nombaOnlineEnabled.Value;
            }
        }

        /// <summary>
        /// The logger is built lazily from the container name in the common configuration, so that
        /// configuration must be available by the first error or warning. The same logger is reused
        /// after that.
        /// </summary>
        private ICollectorEventLogger GetEventLogger()
        {
            return _eventLogger = _eventLogger ?? new CollectorEventLogger(
                CommonContainerConfiguration.AuditSystemSettings.ContainerName,
                CollectorResources.EventSource,
                SystemRecordFilter.FilterMessageText,
                SystemHealthEventFilter.Filter);
        }

        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            // When the component is disabled, a trace message is written and null is returned
            // instead of a component for this scope.
            if (NombaOnlineEnabled)
            {
                return new ScopeProcessWorkflowComponent(this.ContainerId, scopeItem.Id, this._waitTimeout, _arguments);
            }

            Trace.TraceInformation(NombAOnlineResources.NombAOnlineDisabled);
            return null;
        }

        protected override void LogStart()
        {
        }

        protected override void LogStop()
        {
        }

        protected override void LogError(Exception e, string scopeName)
        {
            GetEventLogger().LogRecord(new ServiceRecord(e.Message, scopeName, Status.Error, CollectorResources.EventSource));
        }

        protected override void LogWarning(string message, string scopeName)
        {
            GetEventLogger().LogRecord(new ServiceRecord(message, scopeName, Status.Warning, CollectorResources.EventSource));
        }
    }
}
