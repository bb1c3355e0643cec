/*
 * Provides the shared base for Exchange Online container workflows, binding a container to the
 * Exchange Online audited system and to a status directory taken from that container's
 * configuration. Errors and warnings the base workflow reports go to the collector event log as
 * service records, while start and stop produce no records. The event logger is built on first use
 * from the container name in the base class's loaded configuration.
 */
using System;
using System.Management.Automation;

using Ellavan.AuditCore;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Auditing.NotificationMessages;
using Ellavan.Auditing.PolicyValidator;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common;
using Ellavan.Common.Logging;
using Ellavan.Common.PowerShellHelpers;
using Ellavan.Common.PowerShellHelpers.Measures;
using Ellavan.Common.Services.Time;
using Ellavan.O365.CloudAdministration;
using Ellavan.O365.CloudAdministration.Connections;
using Ellavan.O365.ExchangeAuditServices;
using Ellavan.O365.ExchangeAuditServices.CmdLetExceptions;
using Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.ExchangeOnline
{
    public abstract class CommonExchangeOnlineContainerWorkflow : StatusContainerWokflow
    {
        /// <summary>
        /// Kept as given by the derived workflow; nothing here reads or checks it.
        /// </summary>
        public readonly string InstanceId;

        /// <summary>
        /// Three days (days, hours, minutes, seconds); derived classes can pass it as the timeout
        /// argument.
        /// </summary>
        public static readonly TimeSpan Timeout = new TimeSpan(3, 0, 0, 0);

        private ICollectorEventLogger _eventLogger;
        
        /// <summary>
        /// The status directory is resolved in the base initializer, before this body runs, so the
        /// container configuration must be readable at construction time.
        /// </summary>
        protected CommonExchangeOnlineContainerWorkflow(Guid containerId, string instanceId, string subsystemName, TimeSpan timeout)
            : base(containerId, ExchangeOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid, subsystemName, GetStatusDirectoryPath(containerId), timeout)
        {
            this.InstanceId = instanceId;
        }

        /// <summary>
        /// Static because it runs inside the base constructor call, before the instance exists;
        /// each call loads the container's common configuration again and puts the status directory
        /// under the short-term archive path.
        /// </summary>
        private static string GetStatusDirectoryPath(Guid containerId)
        {
            var commonContainerConfiguration = new CommonContainerConfigurationProvider(containerId,
                ExchangeOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid)
                .GetConfiguration();
            
            RepositoryPathManager pathManager = new RepositoryPathManager(containerId, 
                commonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
            return pathManager.GetStatusDirectoryPath();
        }        

        /// <summary>
        /// Created on first access and then reused, so base CommonContainerConfiguration must be
        /// loaded before the first error or warning is logged.
        /// </summary>
        protected ICollectorEventLogger EventLogger
        {
            get
            {
                if (_eventLogger == null)
                    _eventLogger = new CollectorEventLogger(base.CommonContainerConfiguration.AuditSystemSettings.ContainerName
                                        , CollectorResources.EventSource, SystemRecordFilter.FilterMessageText
                                        , SystemHealthEventFilter.Filter);
                return _eventLogger;
            }
        }

        /// <summary>
        /// Empty overrides: start and stop of the workflow leave no event log record.
        /// </summary>
        protected override void LogStart()
        {
        }

        protected override void LogStop()
        {
        }

        protected override void LogError(Exception e, string scopeName)
        {
            // Log error event in the event log
            this.EventLogger.LogRecord(new ServiceRecord(e.Message, scopeName, Status.Failure, CollectorResources.EventSource));
        }

        protected override void LogWarning(string message, string scopeName)
        {
            // Log warning event in the event log
            this.EventLogger.LogRecord(new ServiceRecord(message, scopeName, Status.Warning, CollectorResources.EventSource));
        }
    }
}
