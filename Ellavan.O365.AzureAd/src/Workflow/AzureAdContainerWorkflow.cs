using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.Configuration;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.O365.AzureAdResources;

namespace Ellavan.O365.AzureAd.Workflow
{
    /// <summary>
    /// Base workflow for Azure AD containers: checks each scope for duplicates before building it,
    /// and sends errors and warnings to the collector event log.
    /// </summary>
    public abstract class AzureAdContainerWorkflow : StatusContainerWokflow
    {
        /// <summary>
        /// 3 * 24 hours = three days.
        /// </summary>
        public static readonly TimeSpan Timeout = new TimeSpan(3 * 24, 0, 0);

        protected AzureAdContainerWorkflow(Guid containerId, string subsystemName, TimeSpan waitTimeout)
            : base(containerId, AzureAdConfigurationProvider.AzureAdAuditedSystemGuid, subsystemName, GetShortTermArchivePath(containerId), waitTimeout)
        {
        }

        /// <summary>
        /// A null component means the scope is not started.
        /// </summary>
        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            if (Validate(scopeItem))
                return base.CreateWorkflowComponent(scopeItem);

            return null;
        }

        /// <summary>
        /// Only a DuplicateItemException rejects the scope; any other exception from the duplicate
        /// check lets the scope through.
        /// </summary>
        protected static bool Validate(ScopeCommonSettings scope)
        {
			try
			{
				var scopeCommonSettigns = scope;
				ItemDuplicateValidator.Validate(scopeCommonSettigns);
            }
            catch (DuplicateItemException)
            {
				var exceptionText = $"Azure AD scope \"{scope.Name}\" cannot be enabled because a Monitoring Plan which targets the same Azure Application ID and Directory ID";
				Trace.TraceError(exceptionText);
				return false;
            }
            catch (Exception)
            {
                return true;
            }
            
            return true;
        }

        /// <summary>
        /// Resolves the status folder under the short-term archive path set in the container's
        /// configuration.
        /// </summary>
        private static string GetShortTermArchivePath(Guid containerId)
        {
            var repository =
                new CommonContainerConfigurationProvider(containerId, AzureAdConfigurationProvider.AzureAdAuditedSystemGuid);
            var configuration = repository.GetConfiguration();
            var pathManager = new RepositoryAzureAdPathManager(configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
            var statusDirectoryPath = pathManager.GetStatusDirectoryPath();
            return statusDirectoryPath;
        }

        private ICollectorEventLogger _eventLogger;

        /// <summary>
        /// Created on first use, because it needs CommonContainerConfiguration, which is read only
        /// at that point.
        /// </summary>
        protected ICollectorEventLogger EventLogger =>
            _eventLogger ?? (_eventLogger = new CollectorEventLogger(CommonContainerConfiguration.AuditSystemSettings.ContainerName,
                CollectorResources.EventSource, SystemRecordFilter.FilterMessageText, SystemHealthEventFilter.Filter));

        /// <summary>
        /// Start and stop are deliberately not logged.
        /// </summary>
        protected override void LogStart()
        {
        }

        protected override void LogStop()
        {
        }

        protected override void LogError(Exception exception, string scopeName)
        {
	        EventLogger.LogRecord(new ServiceRecord( exception.Message, scopeName, Status.Failure,
		        CollectorResources.EventSource));
        }

        protected override void LogWarning(string message, string scopeName)
        {
	        EventLogger.LogRecord(new ServiceRecord(message, scopeName, Status.Warning,
		        CollectorResources.EventSource));
        }

        // Lost from the tree: the container-level warning, which names no scope.
        protected void LogWarning(string message)
        {
            LogWarning(message, string.Empty);
        }

     }
}
