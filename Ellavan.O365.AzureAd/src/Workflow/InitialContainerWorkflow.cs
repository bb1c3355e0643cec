/*
 * Runs the container-level initial reporting workflow. A named SingleInstance keeps one run per
 * container: TrySynchronizeExecution acquires it and Leave releases it. For each scope it builds a
 * component that may launch a child process with -initialscope for the initial summary. It wraps
 * that component with account, tenant and, when needed, Graph API logon validators.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.O365.AzureAd.GraphAPILogons;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.Auditing.Workflow.ComponentModel;
using System.Diagnostics;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class InitialContainerWorkflow : ReportingContainerWorkflow
    {
        private readonly TimeSpan _workflowTimeout;
        /// <summary>
        /// Named from AuditableItemType.TAG and the container id, so two workflows for the same
        /// container compete for the same instance.
        /// </summary>
        private SingleInstance _instance;

        public InitialContainerWorkflow(Guid containerId, TimeSpan waitTimeout)
            : base(containerId, TechnicalResources.InitialReportingWorkflowSubsystem, waitTimeout)
        {
            _workflowTimeout = waitTimeout;
            _instance = new SingleInstance(string.Format("{0}_Initial_{1}", AuditableItemType.TAG, containerId));
        }

        protected override bool TrySynchronizeExecution()
        {
            Trace.TraceInformation("Check that no any workflows with same scope, instance Id " + _instance.InstanceId + "...");

            // A timeout of zero makes the attempt return at once. A false result means the
            // instance is already held, and this run does not execute.
            bool canBeExecuted = _instance.TryMakeSingleInstance(0);
            Trace.TraceInformation(string.Format("Instance Id {0}. Can be executed {1}", _instance.InstanceId, canBeExecuted));
            return canBeExecuted;
        }

        protected override void Leave()
        {
            // Releases the instance taken in TrySynchronizeExecution so a later run for the same
            // container can acquire it.
            _instance.Dispose();
        }

    
        protected override Ellavan.Auditing.Workflow.WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeSettings)
        {
            var azureAppManager = new RepositoryPathManager(scopeSettings.Id, CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
            var azureAdCollectorSettings = AzureAdCollectorSettingsManager.GetSettings(scopeSettings.Id, CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
            FileBasedWorkflowComponentWithResult smallSummaryComponent = null;
            var localAppDataManager = new RepositoryPathManager(scopeSettings.Id, CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
            ApiEndpointConfig apiEndpointConfig = ApiEndpointConfigFactory.Create(localAppDataManager.GetAuditSystemPath(), scopeSettings.Id);
            // The child process is set up only while the initial collection is not complete. Its
            // result goes to a temp file under the base managed object path, and it is bounded by
            // the wait timeout given to the constructor.
            if (!CompletionManager.IsInitialCompeleted(scopeSettings))
            {
                var startInfo = ContainerWorkflowExecutionHelper.CreateProcessStartInfo(ContainerId, scopeSettings.Id);
                startInfo.Arguments = startInfo.Arguments + " -initialscope";
                smallSummaryComponent = new FileBasedWorkflowComponentWithResult(startInfo, FileHelper.CreateTempFileName(azureAppManager.GetBaseManagedObjectPath()), scopeSettings.Id, _workflowTimeout, scopeSettings.Name);
            }

            // With validation disabled the component is returned unwrapped, and it is null when
            // the initial collection is already complete.
            if (azureAdCollectorSettings.DisableValidation)
                return smallSummaryComponent;
            var azureAccountValidator = new AzureAccountValidator(scopeSettings, AzureApplicationType.LogonsGrapApiCollector, apiEndpointConfig, localAppDataManager.GetConnectionCacheFile());
            var tenantNameManager = new TenantScopeValidator(azureAppManager.GetAuditSystemPath(), scopeSettings.Id.ToString(),
                                                   azureAccountValidator.GetTenantName);
            List<IValidator> validators = new List<IValidator> { azureAccountValidator, tenantNameManager};
            // The logons validator is added only when no child process was set up, Graph API
            // logons are enabled and the container configuration collects successful or failed
            // logons.
            if (smallSummaryComponent == null
                && !azureAdCollectorSettings.DisableGraphApiLogons)
            {
                var azureAdConfigProvider = new AzureAdConfigurationProvider(ContainerId, scopeSettings.Id);
                var config = azureAdConfigProvider.GetConfiguration();
                if (config.CollectedActionSettings.SuccessfulLogons
                    || config.CollectedActionSettings.FailedLogons)
                {
                    validators.Add(new MsGraphApiLogonsValidator(scopeSettings,
                                                                 apiEndpointConfig,
                                                                 localAppDataManager.GetConnectionCacheFile()));
                }
            }

            return new ValidatedProcessWorkflowComponent(smallSummaryComponent, validators);
        }
    }
}
