/*
 * Assembles a workflow that collects MAAPI Exchange events for one scope and then applies
 * repository retention. Authentication, collector settings, repository paths and the event filter
 * are all prepared when CreateWorkflow is called. The collection itself lives in a lambda wrapped
 * as a single synchronized work item, and it runs only when the workflow executes. Collection
 * errors and exceptions are reported through the given logger rather than thrown to the caller.
 */
using Ellavan.AuditCoreHelpers.Encryption;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.O365.AzureAd.ConfigurationDataModel;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd;
using Ellavan.Common.AzureAd.PathManagement;
using Ellavan.Common.AzureAd.Authentication.Common.Migration;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.ManagementApi;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.NationalClouds;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit;
using Ellavan.O365.ExchangeOnlineResources;
using Ellavan.O365.CloudServices.DataCollectionSettings;
using Ellavan.O365.AzureAd.Extensions;
using Ellavan.O365.AzureAd.Extensions.Service;
using Ellavan.O365.AzureAd.ManagementApi.Converter;
using Ellavan.O365.AzureAd.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.O365.ExchangeOnline.Workflow.Managers
{
    public class MaapiExchangeWorkflowManager
    {
        public static IWorkflow CreateWorkflow(MaapiExchangeSettings settings, IEventBookmarkProvider bookmarkProvider, ILogger logger)
        {
            Trace.TraceInformation("MAAPI Exchange collection started: {0}", settings.ScopeSettings.Id);

            var workflow = new Ellavan.Auditing.Workflow.Workflow(true);
            ApiEndpointConfig apiEndpointConfig = ApiEndpointConfigFactory.Create(settings.CommonSettings.AuditArchive.ShortTermArchivePath, settings.ScopeSettings.Id);
            var pathProvider = RepositoryPathManager.GetAzureAdRepositoryPathManager();

            // The client is created here, outside the work item, so authentication happens when
            // the workflow is built. Its TenantName keys the collector settings, the repository
            // paths and the synchronization name.
            var client = Ellavan.O365.AzureAd.AzureAdHelper.AuthenticatedClientManager.CreateAuthenticatedClient(settings.ScopeSettings, GraphApiConnectionSettings.Default(), apiEndpointConfig, pathProvider.GetConnectionCacheFile(), AzureApplicationType.App);

            var collectorSettingsManager = new ExchangeOnlineCollectorSettingsManager(settings.CommonSettings.AuditArchive.ShortTermArchivePath,client.TenantName);
            // collectorSettings is captured by the work item, which reads from it the connection
            // limit, the publisher identifier flag and the retention period in days.
            collectorSettingsManager.TryLoad(out var collectorSettings);

            var maapiRepositoryPathManager = new ExchangeMaapiRepositoryPathManager(client.TenantName, settings.ScopeSettings.Id);

            // Combines a filter built from the configured collected types with the non-owner
            // filter. The one instance is shared by every run of the work item.
            var eventFilter = new CompositeAuditLogEventFilter<MaapiExchangeEvent>(new List<IAuditLogEventFilter<MaapiExchangeEvent>>
            {
                new MaapiExchangeFilter(settings.CollectedTypes),
                new NonOwnerMaapiNombaFilter(),
            });

            Action collectMaapiExchange = () =>
            {
                var maapiExchangeRepoPathProvider = maapiRepositoryPathManager.GetMaapiExchangePath();
                var adminAuditRepoPathManager = new AdminAuditLogRepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                var mailAuditRepoPathManager = new MailboxAuditLogRepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                EventRetentionManager retentionManager = new MaapiEvtRetentionManager(new MaapiRepositoryManager(maapiExchangeRepoPathProvider));

                AuditLogFileEventProcessor<MaapiExchangeEvent> auditLogFileEventProcessor = new AuditLogFileEventProcessor<MaapiExchangeEvent>(
                    maapiExchangeRepoPathProvider,
                    SubscriptionType.Exchange,
                    new MaapiExchangeConverter(),
                    bookmarkProvider,
                    retentionManager,
                    eventFilter);
                // The processor is initialized before the EventCollector is built around it.
                auditLogFileEventProcessor.Initialize();

                var eventCollector = new EventCollector(client, auditLogFileEventProcessor, collectorSettings.ManagementApiSettings.ServicePointManagerConnectionLimit, collectorSettings.ManagementApiSettings.UseMaapiPublisherIdentifier, apiEndpointConfig);

                try
                {
                    // Per-item errors come back in collectionErrors, and each one is logged with
                    // the scope name, so they do not abort the run.
                    eventCollector.CollectEvents(out var collectionErrors);
                    foreach (string errorMessage in collectionErrors)
                    {
                        LogCollectionError(logger, errorMessage, settings.ScopeSettings.Name);
                    }
                }
                catch (Exception ex)
                {
                    // A thrown exception is traced in full and logged by message only. It is not
                    // rethrown, so the work item ends normally.
                    Trace.TraceError($"MAAPI collection error: {ex}");
                    LogCollectionError(logger, ex.Message, settings.ScopeSettings.Name);
                }
                finally
                {
                    // Retention runs whether collection succeeded or not. The same
                    // RetentionPeriodDays value applies to the mailbox audit and admin audit
                    // repositories; for example, 90 gives TimeSpan.FromDays(90) for both.
                    auditLogFileEventProcessor.DoRetention();
                    MailboxAuditLogRepositoryRetention.PerformRepositoryRetention(mailAuditRepoPathManager.GetBaseManagedObjectPath(), TimeSpan.FromDays(collectorSettings.RetentionPeriodDays));

                    AdminAuditLogRepositoryRetention.PerformRepositoryRetention(adminAuditRepoPathManager.GetRepositoryPath(), TimeSpan.FromDays(collectorSettings.RetentionPeriodDays));
                }
            };

            // The synchronization name joins the instance id resource and the tenant name with a
            // backslash, for example the id followed by \tenant1.onmicrosoft.com, so the name
            // differs for each tenant.
            var collectItem = new SynchronizedWorkItem(
                new ActionWorkItem(collectMaapiExchange),
                CollectorResources.MaapiAzureExchangeInstanceId + @"\" + client.TenantName);

            workflow.AddWorkItem(collectItem);

            return workflow;
        }

        /// <summary>
        /// Inserts the message into the data collection error resource text and records it with
        /// Error status for the scope under the collector's event source.
        /// </summary>
        private static void LogCollectionError(ILogger logger, string message, string scopeName)
        {
            ServiceRecord record = new ServiceRecord(
                string.Format(Resources.Resources.AzureAuditDataCollectionError, message),
                scopeName,
                Status.Error, CollectorResources.EventSource);

            logger.LogRecord(record);
        }
    }
}
