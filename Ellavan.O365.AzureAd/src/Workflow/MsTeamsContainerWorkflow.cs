/*
 * Defines the Teams container workflow, which the base status container runs for each scope, and a
 * data-collection variant of it. The constructor binds the container to the Teams audited-system
 * id and to a status directory derived from the default short-term archive path. Each scope must
 * pass a duplicate check before the base class builds its component. Errors and warnings go
 * through a collector event logger created on first use, while start and stop write nothing.
 */
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using System;
using CollectorResources = Ellavan.O365.AzureAdResources.CollectorResources;

namespace Ellavan.O365.AzureAd.Workflow
{
    /// <summary>
    /// Abstract Office 365 container workflow
    /// </summary>
    public abstract class MsTeamsContainerWorkflow : StatusContainerWokflow
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromDays(3);

        /// <summary>
        /// The status directory is computed by a static helper inside the base-constructor call,
        /// because instance members cannot be used before the base constructor runs.
        /// </summary>
        protected MsTeamsContainerWorkflow(Guid containerId, string subsystemName, TimeSpan waitTimeout)
            : base(containerId, AzureAdConfigurationProvider.TeamsAuditedSystemGuid, subsystemName, GetShortTermArchiveMainDirectory(containerId), waitTimeout)
        {
        }

        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            // A scope that fails validation gets null instead of a workflow component; only a
            // valid scope reaches the base implementation.
            var skip = !Validate(scopeItem);
            if (skip)
                return null;

            return base.CreateWorkflowComponent(scopeItem);
        }

#pragma warning disable IDE1006

        /// <summary>
        /// Builds default common settings for the Azure AD audited system and maps their short-term
        /// archive path to its status directory, so the returned path does not depend on the
        /// container id.
        /// </summary>
        private static string GetShortTermArchiveMainDirectory(Guid containerId)
        {
            var pm = new RepositoryAzureAdPathManager(CommonSettingsUpdaterAccumulated.CreateDefaultCommonSettings(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid).AuditArchive.ShortTermArchivePath);
            return pm.GetStatusDirectoryPath();
        }
#pragma warning restore IDE1006

        private ICollectorEventLogger eventLogger;

        /// <summary>
        /// Built on first access and cached in eventLogger. The container name comes from the base
        /// configuration, and records pass through the system record and health event filters.
        /// </summary>
        protected ICollectorEventLogger EventLogger => this.eventLogger ?? (this.eventLogger = new CollectorEventLogger(CommonContainerConfiguration.AuditSystemSettings.ContainerName,
            CollectorResources.TeamsEventSource,
            SystemRecordFilter.FilterMessageText,
            SystemHealthEventFilter.Filter));

        /// <summary>
        /// Returns false if scope duplication detected.
        /// </summary>
        protected static bool Validate(ScopeCommonSettings scope)
        {
            try
            {
                // Only DuplicateItemException marks the scope as invalid. Any other exception from
                // the validator is caught, and the scope still counts as valid.
                ItemDuplicateValidator.Validate(scope);
                return true;
            }
            catch (DuplicateItemException)
            {
                var errorMessage = "The Azure AD scope \"" + scope.Name + "\" will be skipped as it duplicates another scope. All related events will be written to IT Audit Excellence log.";
                System.Diagnostics.Trace.TraceError(errorMessage);
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        protected override void LogStart() { }

        protected override void LogStop() { }

        protected override void LogError(Exception e, string scopeName)
        {
            // Errors and warnings are written with the scope name as source and the general event
            // source as header, not the Teams source used to build the logger.
            EventLogger.LogRecord(new ServiceRecord(message: e.Message, source: scopeName, status: Status.Error, sourceHeader: CollectorResources.EventSource));
        }

        protected override void LogWarning(string message, string scopeName)
        {
            EventLogger.LogRecord(new ServiceRecord(message: message, source: scopeName, status: Status.Warning, sourceHeader: CollectorResources.EventSource));
        }
    }

    public class MsTeamsDataCollectionContainerWorkflow : MsTeamsContainerWorkflow
    {
        // The subsystem's name is a hidden string: its key stands as text (StringDecoder.Standin.cs).
        private const string SubsystemName = "MsTeamsDataCollectionWorkflowSubsystem";

        public MsTeamsDataCollectionContainerWorkflow(Guid containerId, TimeSpan waitTimeout)
            : base(containerId, SubsystemName, waitTimeout)
        {
        }

        /// <summary>
        /// Supplies the fixed text AuditArchiveMode as the extra parameter for scope processing.
        /// </summary>
        protected override string GetAdditionalScopeProcessParameters()
        {
            return "AuditArchiveMode";
        }
    }
}
