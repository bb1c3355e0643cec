/*
 * Builds a validation workflow for a Teams scope. One synchronized item checks the tenant scope
 * and then the Azure account. An optional second item writes the logger's status and records to
 * the error file. Setup runs inside a try; if it throws, the error is logged and the workflow is
 * returned without the validation item, though the status item is still added. Everything is
 * static, so state travels only through variables captured by the lambdas.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.AzureApiHelper;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAdResources;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.AzureAd.Workflow.Managers
{
    public class TeamsValidationWorkflowManager
    {
        public static IWorkflow CreateWorkflow(AzureAdSettings settings,
            AzureAdCollectorSettings collectorSettings,
            ILogger logger,
            string errorFileName = null
            )
        {
            var workflow = new Auditing.Workflow.Workflow(true);

            try
            {
                Trace.TraceInformation("Create workflow for '{0}'", settings.ScopeSettings.Id.ToString());

                // Sets a process-wide .NET default that applies to ServicePoint objects created
                // afterwards, not only to this workflow.
                ServicePointManager.DefaultConnectionLimit = collectorSettings.ServicePointManagerConnectionLimit;

                var repositoryPathManager = new RepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath, null);

                // The validated scope name feeds both the tenant validator and the synchronization
                // key below.
                var scopeName = new AzureAdScopeNamingHandlerExternal(settings.CommonSettings.AuditArchive.ShortTermArchivePath)
                    .GetValidScopeName(settings.ScopeSettings);

                var tenantValidator = new TenantScopeValidator(repositoryPathManager.GetAuditSystemPath(),
                    settings.ScopeSettings.Id.ToString("D"),
                    scopeName);

                // The synchronization key is the Exchange instance id, an underscore and the scope
                // name; for a scope named Sales it ends in "_Sales".
                workflow.AddWorkItem(new SynchronizedWorkItem(
                    new ActionWorkItem(() =>
                    {
                        var apiEndpointConfig = ApiEndpointConfigFactory.Create(repositoryPathManager.GetAuditSystemPath(), settings.ScopeSettings.Id);
                        // The returned client is discarded. The call runs before the validators
                        // and uses the same connection cache file as the account validator.
                        AuthenticatedClientManager.CreateAuthenticatedClient(settings.ScopeSettings, collectorSettings.GraphApiConnectionSettings,
                            apiEndpointConfig, repositoryPathManager.GetConnectionCacheFile(), AzureApplicationType.MsGraphApp);
                        var accountValidator = new AzureAccountValidator(settings.ScopeSettings, AzureApplicationType.MsGraphApp,
                            apiEndpointConfig,
                            repositoryPathManager.GetConnectionCacheFile());

                        // Tenant validation runs first; if it throws, account validation does not
                        // run.
                        tenantValidator.Validate();
                        accountValidator.Validate();
                    }, null),
                    CollectorResources.MaapiAzureExchangeInstanceId + "_" + scopeName, true));
            }
            catch (Exception ex)
            {
                Trace.TraceError("Workflow failed with error {0} {1}", ex.Message, ex.StackTrace);
                LogError(logger, ex.Message, settings.ScopeSettings.Name);
            }

            // Unlike the snapshot manager, the status time here is taken when the item runs. A
            // logger that is not an ILoggerReader makes the cast throw, and that is only traced.
            if (!string.IsNullOrEmpty(errorFileName))
            {
                Trace.TraceInformation("SnapshotWorkflowManager: write execution result to file. Path '" + errorFileName);
                workflow.AddWorkItem(new ActionWorkItem(() =>
                {
                    try
                    {
                        Trace.TraceInformation("Write execution result to file: " + errorFileName);
                        var status = CompositeExecutorHelper.GetStatus((ILoggerReader)logger);
                        status.Time = DateTime.UtcNow;
                        var records = ((ILoggerReader)logger).GetRecords().ToList();
                        status.ServiceRecords = new List<ServiceRecord>(records);
                        var statusClient = new IpcWorkflowResultStatusClient(errorFileName);
                        statusClient.SetStatus(status);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Write execution result to file failed: " + ex);
                    }
                }, null));
            }
            else
            {
                Trace.TraceInformation("SnapshotWorkflowManager: parameter errorFileName neither token nor file path. Write execution result to file ignored.");
            }

            return workflow;
        }

        /// <summary>
        /// Logs a failure record with the audit-data-collection error template, the given scope
        /// name and the general event source.
        /// </summary>
        private static void LogError(ILogger logger, string errorMessage, string name)
        {
            var record = new ServiceRecord(string.Format(Resources.Resources.AzureAuditDataCollectionError, errorMessage), name, Status.Failure, CollectorResources.EventSource);
            logger.LogRecord(record);
        }
    }
}
