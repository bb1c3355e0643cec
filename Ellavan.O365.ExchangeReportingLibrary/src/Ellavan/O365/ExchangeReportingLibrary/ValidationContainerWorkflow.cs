/*
 * Validates the account an Exchange Online container uses before its work runs, and lets only one
 * such validation run at a time per container. CreateWorkflowComponent reads the scope's collector
 * settings and picks one of two builders. One checks an Azure application account for database
 * collection; the other opens a light PowerShell session and checks the Exchange account. Each
 * wraps its single validator in a ValidatedProcessWorkflowComponent. TrySynchronizeExecution takes
 * a named single-instance lock held in _validationSingleInstance, Leave disposes it, and
 * OnLicenseExpired runs a summary report and then logs a warning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Ellavan.ADA.ExchangeServer.AdminAuditLog;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.ComponentModel;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Services.Security;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.Settings;
using Ellavan.O365.ExchangeOnlineResources;
using Ellavan.O365.ExchangeReportingLibrary.Helpers;

namespace Ellavan.O365.ExchangeReportingLibrary
{
    /// <summary>
    ///     Provides a mechanism to validate engine dependencies.
    /// </summary>
    /// <remarks>
    ///     ValidationWorkflow is Ellavan workflow component.
    /// </remarks>
    public class ValidationContainerWorkflow : ExchangeOnlineContainerWokflow
    {
        private readonly TimeSpan _timeout;

        private SingleInstance _validationSingleInstance;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ValidationContainerWorkflow" /> class.
        /// </summary>
        /// <param name="containerId">
        ///     The container identifier.
        /// </param>
        /// <param name="waitTimeout">
        ///     The wait operation wait timeout.
        /// </param>
        public ValidationContainerWorkflow(Guid containerId, TimeSpan waitTimeout)
            : base(containerId, CollectorResources.ValidationWorkflowSubsystem, waitTimeout)
        {
            _timeout = waitTimeout;

            // The lock name joins InstanceId with the container id, so validations for the same
            // container under the same instance id contend for one lock while different containers
            // do not.
            _validationSingleInstance = new SingleInstance($"{InstanceId}_{containerId}");
        }

        /// <summary>
        ///     When license has expired actions.
        /// </summary>
        protected override void OnLicenseExpired()
        {
            // The summary report runs before the warning is logged. The warning text is the status
            // text when the license is a trial and the outro text otherwise.
            new SummaryReportWorkflowFactory(CommonContainerConfiguration.AuditSystemSettings, CommonContainerConfiguration.CommonSettings).
                CreateWorkflow().Run();

            EventLogger.LogRecord(new ServiceRecord(
                new LicenseManager(CommonContainerConfiguration.AuditSystemSettings.Id).Trial
                    ? ReportResources.GetStatusText()
                    : ReportResources.GetOutroText(),
                null,
                Status.Warning,
                CollectorResources.EventSource));
        }

        protected override WorkflowComponent CreateWorkflowComponent(
            Ellavan.AuditCoreHelpers.ConfigurationDataModel.ScopeCommonSettings scope)
        {
            // Settings are read for this scope using the short-term archive path, and the
            // collection type alone decides the validator. Any value other than None, such as
            // PowerShellWithMaapi, gets the Azure account check; None falls back to the PowerShell
            // account check.
            var settings =
                ExchangeOnlineCollectorsSettingsProvider.ProvideAndSave(
                    scope,
                    this.CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);

            return settings.AuditLogDataCollectionType != Ellavan.O365.CloudServices.DataCollectionSettings
                .AuditLogDataCollectionType.None
                    ? this.CreateDatabaseValidationWorkflowComponent(scope)
                    : this.CreatePowershellValidationWorkflowComponent(scope);
        }

        private WorkflowComponent CreatePowershellValidationWorkflowComponent(
            Ellavan.AuditCoreHelpers.ConfigurationDataModel.ScopeCommonSettings scope)
        {
            // The idle timeout and command retry count come from the per-container Exchange Online
            // module settings and are passed straight to the PowerShell session.
            var exchangeOnlineSettings = ExchangeOnlineModuleSettingsManager.GetExchangeOnlineModuleSettings(
                scope.ContainerId);

            var endpointConfig = ApiEndpointConfigFactory.Create(
                this.CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath,
                scope.Id);

            // The stored password is turned from a SecureString into a plain string to open the
            // session. The session imports only the cmdlet set that the validation class lists.
            var exchangeAccountValidator = new
                Ellavan.O365.ExchangeOnline.ExchangeAccountValidator(
                PowershellConnectionCreator.CreateLightSession(
                    scope.AccountInfo.UserName,
                    Ellavan.Common.Services.Security.SecureStringServices.SecureStringToString(scope.AccountInfo.Password),
                    Ellavan.O365.ExchangeAuditServices.Validation.ExchangeAccountValidator.ImportedCmdlets,
                    exchangeOnlineSettings.ConnectionIdleTimeout,
                    exchangeOnlineSettings.CommandExecutionRetryCount,
                    endpointConfig.ExchangeOnlinePowerShellEndpoint),
                scope,
                this.CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);

            // The list holds one validator, and the first constructor argument is null here and in
            // the database branch alike.
            var component = new ValidatedProcessWorkflowComponent(
                null,
                new List<IValidator>
                    {
                        exchangeAccountValidator,
                    });
            return component;
        }

        private WorkflowComponent CreateDatabaseValidationWorkflowComponent(
            Ellavan.AuditCoreHelpers.ConfigurationDataModel.ScopeCommonSettings scope)
        {
            var azureManager = RepositoryPathManager.GetAzureAdRepositoryPathManager();

            var endpointConfig = ApiEndpointConfigFactory.Create(
                this.CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath,
                scope.Id);

            // The cache file comes from the Azure AD repository path manager. The
            // DatabaseCollection application type is the same type the mailbox audit workflow uses
            // when it authenticates for MAAPI collection.
            var azureAccountValidator = new AzureAccountValidator(
                scope,
                AzureApplicationType.DatabaseCollection,
                endpointConfig,
                azureManager.GetConnectionCacheFile());

            var component = new ValidatedProcessWorkflowComponent(
                null,
                new List<IValidator>
                    {
                        azureAccountValidator,
                    });
            return component;
        }


        protected override bool TrySynchronizeExecution()
        {
            Trace.TraceInformation($"[{this.GetType().Name}] Entering critical section: {_validationSingleInstance.InstanceId}");

            // Waits up to CommonExchangeOnlineContainerWorkflow.Timeout to become the single
            // instance, and the boolean result is returned to the caller unchanged.
            var isSingleInstance = _validationSingleInstance.TryMakeSingleInstance(CommonExchangeOnlineContainerWorkflow.Timeout);

            Trace.TraceInformation($"[{this.GetType().Name}] Leaving critical section. InstanceId: {_validationSingleInstance.InstanceId}; IsSingleInstance: {isSingleInstance}");

            return isSingleInstance;
        }

        protected override void Leave()
        {
            // Releases the lock taken in TrySynchronizeExecution by disposing the single-instance
            // object.
            _validationSingleInstance.Dispose();
        }
    }
}
