/*
 * Builds a two-step workflow that stores the tenant name and then collects Microsoft Teams usage
 * events through the management API into a local audit log repository. CreateWorkflow
 * authenticates one client and writes tenant metadata right away, before returning. The two
 * lambdas only run when the workflow executes its work items. They share the client, the endpoint
 * config and the repository path manager. The tenant resolver is added before the collection
 * runner, which is wrapped in a SynchronizedWorkItem keyed by the instance id plus the tenant
 * name.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.AzureApi;
using Ellavan.Common.NationalClouds;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.ManagementApi.Converter;
using Ellavan.O365.AzureAd.ManagementApi.Filter;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAdResources;
using Ellavan.O365.CloudServices.TenantMetadata;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;


namespace Ellavan.O365.AzureAd.Workflow.Managers
{
    public class MicrosoftTeamsWorkflowManager
    {
        public static IWorkflow CreateWorkflow(AzureAdSettings settings, AzureAdCollectorSettings collectorSettings,
                                               ILogger logger)
        {
            Trace.TraceInformation("Microsoft Teams Workflow for '{0}' started.", settings.ScopeSettings.Id);
            // This is a process-wide static, so the limit applies to every HTTP connection in the
            // process, not only this workflow's. It is set before any client is created.
            ServicePointManager.DefaultConnectionLimit = collectorSettings.ServicePointManagerConnectionLimit;

            Auditing.Workflow.Workflow workflow = new Auditing.Workflow.Workflow(true);

            // Supplies the audit system path, the connection cache file and the managed object
            // path used below, all under this scope id and the short-term archive.
            var repositoryPathManager = new RepositoryPathManager(settings.ScopeSettings.Id,
                                                                  settings.CommonSettings.AuditArchive.ShortTermArchivePath);

            var endpointConfig = ApiEndpointConfigFactory.Create(repositoryPathManager.GetAuditSystemPath(),
                                                                 settings.ScopeSettings.Id);

            // Authentication runs here, outside any try block, so a failure makes CreateWorkflow
            // itself throw instead of logging a collection error.
            var client =
                AzureAdHelper.AuthenticatedClientManager.CreateAuthenticatedClient(settings.ScopeSettings,
                                                                                   collectorSettings.GraphApiConnectionSettings,
                                                                                   endpointConfig,
                                                                                   repositoryPathManager.GetConnectionCacheFile());

            // The using block disposes the storage right after the single write of the client's
            // tenant name as the organizational unit.
            using (var tenantMetadataStorage =
                TenantMetadataStorage.Create(settings.ScopeSettings.Id,
                                             repositoryPathManager.GetBaseManagedObjectPath()))
            {
                var metadata = new TenantMetadataContainer()
                {
                    OrganizationalUnit = client.TenantName
                };
                tenantMetadataStorage.Write(metadata);
            }

            // Each run builds a fresh bookmark provider, retention manager, filter and processor,
            // so no processor state carries over between runs.
            Action teamsUsageCollectionRunner = () =>
            {
                var bookmarkProvider =
                    new MaapiTeamsEventBookmarkProvider(settings.ScopeSettings.Id,
                                                        settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                var teamsRepositoryPathManager =
                    new MsTeamsAuditLogRepositoryPathManager(settings.ScopeSettings.Id,
                                                             settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                // Retention is bound to the same audit log path the processor writes to.
                var retentionSettingsManager =
                    new MaapiEvtRetentionManager(new MaapiRepositoryManager(teamsRepositoryPathManager.GetAuditLogPath()));
                var filter = new MaapiTeamsEventFilter();
                var eventProcessor = new AuditLogFileEventProcessor<MaapiTeamsEvent>(teamsRepositoryPathManager.GetAuditLogPath(),
                                                                                     Common.AzureApi.ManagementApi.SubscriptionType.General,
                                                                                     new MaapiTeamsConverter(),
                                                                                     bookmarkProvider,
                                                                                     retentionSettingsManager,
                                                                                     filter);

                // Picks the item with the latest TimeWritten, whatever the input order: for items
                // written at 10:00, 12:00 and 11:00 it returns the 12:00 one. It returns null for
                // a null or empty sequence.
                eventProcessor.InitialContentSelector = s =>
                {
                    return s?.OrderBy(x => x.TimeWritten).LastOrDefault();
                };

                // Unlike the selector above, this takes the last event in enumeration order, not
                // the latest by time. An empty batch leaves the ref time and id unchanged, so the
                // previous position is kept. A null sequence would throw from LastOrDefault.
                eventProcessor.SelectLastEvent = (IEnumerable<MaapiTeamsEvent> events, ref DateTime lastEventTime, ref Guid lastEventId) =>
                {
                    var lastEvent = events.LastOrDefault();
                    if (lastEvent != null)
                    {
                        Trace.TraceInformation(string.Format("Event time {0}, event generated time {1}",
                                               lastEvent.TimeWritten, lastEvent.TimeGenerated));
                        lastEventTime = lastEvent.TimeWritten;
                        lastEventId = lastEvent.Id;
                    }
                };
                
                // The processor is initialized before the collector is given it.
                eventProcessor.Initialize();

                var eventCollector = new EventCollector(client,
                                                        eventProcessor,
                                                        collectorSettings.ServicePointManagerConnectionLimit,
                                                        collectorSettings.UsePublisherIdentifierFeatureManagementApi,
                                                        endpointConfig);

                try
                {
                    // Errors reported through the out array do not stop the run. Each one becomes
                    // a separate error record for the scope.
                    eventCollector.CollectEvents(out var errors);
                    foreach (var error in errors)
                    {
                        LogCollectionError(logger, error, settings.ScopeSettings.Name);
                    }
                }
                catch (Exception ex)
                {
                    // The trace gets the full exception, while the logger gets only the message.
                    Trace.TraceError($"Failed to collect events from Teams Usage: {ex}");
                    LogCollectionError(logger, ex.Message, settings.ScopeSettings.Name);
                }
                finally
                {
                    // Retention runs whether collection succeeded, reported errors or threw.
                    eventProcessor.DoRetention();
                }
            };

            // A stored tenant name wins. The client is only queried when the stored name is null
            // or empty.
            Action accountTenantResolver = () =>
            {
                try
                {
                    var resolver = new AccountTenantResolver(settings.ScopeSettings, repositoryPathManager.GetAuditSystemPath());
                    var tenantName = resolver.GetTenantName();

                    if (string.IsNullOrEmpty(tenantName))
                    {
                        var resolvedTenantName = resolver.ResolveTenantName(client);
                        tenantName = resolvedTenantName;
                    }

                    var tenantStorageFilePath = Path.Combine(
                        new AzureAdAuditLogRepositoryPathManager(
                            settings.ScopeSettings.Id,
                            settings.CommonSettings.AuditArchive.ShortTermArchivePath).GetManagedObjectPath(),
                        TenantStorage.DefaultFileName);

                    var tenantStorage = new TenantStorage(tenantStorageFilePath);

                    // A tenant file that already exists is never overwritten, so later runs keep
                    // the first saved name.
                    if (tenantStorage.GetTenant() == null)
                        tenantStorage.SaveTenant(new Tenant { Name = tenantName });
                }
                catch (Exception ex)
                {
                    // Any failure here is only traced, so it never stops the workflow or reaches
                    // the logger.
                    Trace.TraceError("Cannot save tenant name: {0}", ex);
                }
            };

            workflow.AddWorkItem(new ActionWorkItem(accountTenantResolver));
            // Uses the same key string as the MsGraph workflow below.
            workflow.AddWorkItem(new SynchronizedWorkItem(new ActionWorkItem(teamsUsageCollectionRunner), CollectorResources.MaapiAzureExchangeInstanceId + "_" + client.TenantName));

            return workflow;
        }

        private static void LogCollectionError(ILogger logger, string error, string scopeName)
        {
            // Formats the shared data-collection error template with the message and marks the
            // record as an error from the Teams event source.
            var record =
                new ServiceRecord(
                    string.Format(Resources.Resources.AzureAuditDataCollectionError,
                                  error), scopeName, Status.Error, CollectorResources.TeamsEventSource);
            logger.LogRecord(record);
        }
    }
}
