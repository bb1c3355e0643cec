/*
 * Builds a workflow that collects Azure AD audit events through Microsoft Graph and, when enabled,
 * Exchange audit events through the management API. CreateWorkflow authenticates a client, writes
 * tenant metadata and works out which Exchange event origins to keep, all before returning. The
 * audit log runner then starts the Graph collection and the optional Exchange collection on
 * separate AsyncTaskRunners. It returns only after both have finished. The client, the endpoint
 * config, the Graph connection and the origin list are built once and captured by the runner
 * lambdas. The tenant resolver is added first, then the runner under a SynchronizedWorkItem keyed
 * by the instance id plus the tenant name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.ManagementApi.Converter;
using Ellavan.O365.AzureAd.ManagementApi.Filter;
using Ellavan.O365.AzureAd.MsGraph;
using Ellavan.O365.AzureAd.MsGraph.Batching;
using Ellavan.O365.AzureAd.MsGraph.Converter;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAdResources;
using Ellavan.O365.CloudServices.DataCollectionSettings;
using Ellavan.O365.CloudServices.TenantMetadata;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.AzureApi;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.NationalClouds;


namespace Ellavan.O365.AzureAd.Workflow.Managers
{
    public class MsGraphApiWorkflowManager
    {
        public static IWorkflow CreateWorkflow(AzureAdSettings settings, AzureAdCollectorSettings collectorSettings,
            ILogger logger)
        {
            Trace.TraceInformation("MsGraph Workflow for '{0}' started.", settings.ScopeSettings.Id);
            // This is a process-wide static, set before the client exists. The same connection
            // limit is passed again to the Exchange EventCollector below.
            ServicePointManager.DefaultConnectionLimit = collectorSettings.ServicePointManagerConnectionLimit;

            Auditing.Workflow.Workflow workflow = new Auditing.Workflow.Workflow(true);
            var repositoryPathManager = new RepositoryPathManager(settings.ScopeSettings.Id,
                                                                  settings.CommonSettings.AuditArchive.ShortTermArchivePath);

            var endpointConfig = ApiEndpointConfigFactory.Create(repositoryPathManager.GetAuditSystemPath(),
                                                                 settings.ScopeSettings.Id);

            // Connects with GraphApiConnectionSettings.Default() rather than the collector's
            // GraphApiConnectionSettings. A failure here throws out of CreateWorkflow.
            var client =
                AzureAdHelper.AuthenticatedClientManager.CreateAuditSystemAuthenticatedClient(
                    settings.ScopeSettings,
                    GraphApiConnectionSettings.Default(),
                    endpointConfig,
                    repositoryPathManager.GetConnectionCacheFile(),
                    false);

            // The storage is disposed right after the single write of the tenant name.
            using (var tenantMetadataStorage =
                TenantMetadataStorage.Create(settings.ScopeSettings.Id,
                                             repositoryPathManager.GetBaseManagedObjectPath()))
            {
                var metadata = new TenantMetadataContainer
                {
                    OrganizationalUnit = client.TenantName
                };
                tenantMetadataStorage.Write(metadata);
            }
            // ExchangeOnline is always collected. Nomba is appended only when both checks below
            // succeed.
            var origins = new Collection<ExchangeEventOrigin> {ExchangeEventOrigin.ExchangeOnline};

            // Set only inside the callback. If the settings cannot be loaded, or the callback
            // never runs, it stays false and Nomba events are not added.
            bool isNombaConfigurationExists = false;

            CollectorPathsProviderHelper.ExecuteAction(cpp =>
            {
               // Reads the Exchange Online collector settings stored under the short-term path of
               // the NOMBA collector instance for this tenant.
               if( new ExchangeOnlineCollectorSettingsManager(cpp.GetShortTermPath(Guid.Parse(Constants.CollectorInstanceId.NOMBA)), client.TenantName )
                    .TryLoad(out ExchangeOnlineCollectorSettings exchangeOnlineCollectorSettings))
               {
                   // True only for the MonitoringPlansAndMicrosoftGraphApi collection type. Any
                   // other type leaves the flag false.
                   isNombaConfigurationExists =exchangeOnlineCollectorSettings.AuditLogDataCollectionType==AuditLogDataCollectionType.MonitoringPlansAndMicrosoftGraphApi;
               }
            });
            
            // The && short-circuits, so the mailbox audit configuration is queried through the
            // client only when the stored settings asked for it.
            if(isNombaConfigurationExists && MonitoringPlanSearcher.MailboxAuditConfigurationExists(client))
            {
                origins.Add(ExchangeEventOrigin.Nomba);
            }

            // One v1.0 Graph connection is shared by every run of the audit log runner.
            var msGraphApiConnection = new MsGraphApiConnection(client, endpointConfig, Ellavan.Common.AzureApi.Common.GraphApiVersion.MsGraphV1);

            Trace.TraceInformation("MsGraph Workflow for '{0}' graph connection created.",
                                   settings.ScopeSettings.Id);

            Action auditLogRunner = () =>
            {
                VelleNoGraphEventProcessor eventProcessor;
                var azureAdRepositoryPathManager = new AzureAdAuditLogRepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath );
                // Both processor variants get the same path, converter, filter and backward
                // overlap. The setting chooses only whether events go to one file or to several.
                // The filter receives the inverse of DisableManagedAPILogons.
                if (collectorSettings.AuditLogCollectorSettings.CollectEventsInMultipleFiles)
                {
                    eventProcessor = new MsGraphEventProcessorMultipleFiles(azureAdRepositoryPathManager.GetAuditLogPath(),
                                                                            new MsGraphApiAzureAdConverter(),
                                                                            new MaapiAzureAdEventFilter(settings.CollectedActionSettings,
                                                                                                        !collectorSettings.DisableManagedAPILogons),
                                                                            collectorSettings.AuditLogCollectorSettings
                                                                                             .AuditLogBackwardEventOverlap);
                }
                else
                {
                    eventProcessor = new MsGraphEventProcessorSingleFile(azureAdRepositoryPathManager.GetAuditLogPath(),
                                                                         new MsGraphApiAzureAdConverter(),
                                                                         new MaapiAzureAdEventFilter(settings.CollectedActionSettings,
                                                                                                     !collectorSettings.DisableManagedAPILogons),
                                                                         collectorSettings.AuditLogCollectorSettings
                                                                                          .AuditLogBackwardEventOverlap);
                }
                // Initialized on the workflow thread before collection starts on the task runner.
                eventProcessor.Initialize();
                
                Trace.TraceInformation("AzureAd collector '{0}' event processor created.",
                                       settings.ScopeSettings.Id);

                var batchingParameters = CreateBachingParameters(collectorSettings);

                var collector = new MsGraphEventCollector(msGraphApiConnection, eventProcessor, batchingParameters);

                // Holds every started runner so that all of them can be waited on at the end of
                // this lambda.
                var list = new List<AsyncTaskRunner>();
                var asyncTaskRunner = new AsyncTaskRunner();

                asyncTaskRunner.Start(() =>
                {
                    try
                    {
                        collector.CollectEvents(out var errors);
                        foreach (var ert in errors)
                        {
                            LogCollectionError(logger, ert, settings.ScopeSettings.Name);
                        }
                    }
                    catch (AzureAdAuthenticationException ex)
                    {
                        Trace.TraceError("Cannot connect: " + ex.Message);
                        if (settings.ScopeSettings.CredentialsType == CredentialsType.ApplicationAccount)
                        {
                            LogConnectentionError(logger, ex.Message, settings.ScopeSettings);
                        }
                        else
                        {
                            LogCollectionError(logger, ex.Message, settings.ScopeSettings.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Failed to collect events from AzureAD Audit Log: " + ex.Message);
                        LogCollectionError(logger, ex.Message, settings.ScopeSettings.Name);
                    }
                    finally
                    {
                        // Disposal happens in finally on the runner, after collection has
                        // finished, and only for processor types that implement IDisposable.
                        if (eventProcessor is IDisposable)
                            ((IDisposable) eventProcessor).Dispose();
                    }
                });

                list.Add(asyncTaskRunner);

                // When Exchange audit is off, only the Graph runner is in the list.
                if (collectorSettings.ExchangeAuditEnabled)
                {
                    var exchangeAuditLogBookmarkProvider =
                        new MaapiAzureExchangeEventBookmarkProvider(settings.ScopeSettings.Id,
                                                                    settings.CommonSettings.AuditArchive.ShortTermArchivePath,
                                                                    client.TenantName);
                    var repositoryExchangeTenantPathManager =
                        new RepositoryExchangeTenantPathManager(settings.CommonSettings.AuditArchive.ShortTermArchivePath, client.TenantName);

                    var exchangeAuditLogRepositoryPathManager =
                        new ExchangeAuditLogRepositoryPathManager(settings.ScopeSettings.Id,
                                                         settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                    // Retention covers two locations: the tenant short-term path the processor
                    // writes to and the Exchange audit log path of this scope.
                    var repositoryPathManagers = new List<IEventFileRepositoryManager>
                        {
                            new MaapiRepositoryManager(repositoryExchangeTenantPathManager.GetExchangeTenantShortTermPath()),
                            new MaapiRepositoryManager(exchangeAuditLogRepositoryPathManager.GetAuditLogPath())
                        };

                    var exchangeAuditLogRetention =
                        new MaapiEvtRetentionManager(new CompositeRepositoryManager(repositoryPathManagers));
                    // Combines the origin filter, which uses the origins computed at workflow
                    // creation, with the non-owner Nomba filter.
                    CompositeAuditLogEventFilter<MaapiExchangeEvent> filter = new CompositeAuditLogEventFilter<MaapiExchangeEvent>(new List<IAuditLogEventFilter<MaapiExchangeEvent>>()
                    {
                                new MaapiExchangeFilter(origins),
                                new NonOwnerMaapiNombaFilter()
                    });
                    var exchangeAuditLogProcessor = new AuditLogFileEventProcessor<MaapiExchangeEvent>(
                        repositoryExchangeTenantPathManager.GetExchangeTenantShortTermPath(),
                        Common.AzureApi.ManagementApi.SubscriptionType.Exchange,
                        new MaapiExchangeConverter(),
                        exchangeAuditLogBookmarkProvider,
                        exchangeAuditLogRetention,
                        filter );
                    exchangeAuditLogProcessor.Initialize();
                    // A second collector on the same authenticated client, pulling the Exchange
                    // subscription through the management API.
                    var evtCollector = new ManagementApi.EventCollector(client,
                                                                        exchangeAuditLogProcessor,
                                                                        collectorSettings.ServicePointManagerConnectionLimit,
                                                                        collectorSettings.UsePublisherIdentifierFeatureManagementApi,
                                                                        endpointConfig);

                    var asyncTaskRunner2 = new AsyncTaskRunner();
                    asyncTaskRunner2.Start(() =>
                    {
                        // If CollectEvents throws, the loop is skipped and only the exception is
                        // logged.
                        string[] errors = null;
                        try
                        {
                            evtCollector.CollectEvents(out errors);
                            foreach (var error in errors)
                            {
                                LogCollectionError(logger, error, settings.ScopeSettings.Name);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("Failed to collect events from Exchange: " + ex.Message);
                            LogCollectionError(logger, ex.Message, settings.ScopeSettings.Name);
                        }
                        finally
                        {
                            // Retention runs on this runner after collection, whatever the
                            // outcome.
                            exchangeAuditLogProcessor.DoRetention();
                        }
                    });
                    list.Add(asyncTaskRunner2);
                }

                // Each wait is sequential, so the end trace below is written only after the Graph
                // run and any Exchange run have both finished.
                foreach (var asyncTaskRunner1 in list)
                {
                    asyncTaskRunner1.Wait();
                }

                Trace.TraceInformation($"MsGraph Workflow for '{settings.ScopeSettings.Id}' ended.");
            };

            // Unlike the Teams workflow, there is no try/catch here, so a resolve or storage
            // failure propagates to the workflow. An existing tenant file is still never
            // overwritten.
            Action accountTenantResolver = () =>
            {
                var resolver = new AccountTenantResolver(settings.ScopeSettings, repositoryPathManager.GetAuditSystemPath() );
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

                if (tenantStorage.GetTenant() == null)
                    tenantStorage.SaveTenant(new Tenant { Name = tenantName });
            };

            workflow.AddWorkItem(new ActionWorkItem(accountTenantResolver));
            // Uses the same key string as the Teams workflow.
            workflow.AddWorkItem(new SynchronizedWorkItem(new ActionWorkItem(auditLogRunner), CollectorResources.MaapiAzureExchangeInstanceId + "_" + client.TenantName));

            return workflow;
        }

        /// <summary>
        /// Copies the batch count, the requests per batch and the minimal request interval from the
        /// audit log settings. A policy is then attached, and both policies share the same
        /// next-page wait time. RetryAfterBatcherPolicy, which also gets the minimal retry-after
        /// wait, is used only when TrustMinimalRetryAfterValueAuditLog is set. Otherwise
        /// DefaultBatcherPolicy is used.
        /// </summary>
        private static BatchingParameters CreateBachingParameters(AzureAdCollectorSettings settings)
        {
            var batchingParameters = new BatchingParameters(
                    settings.AuditLogCollectorSettings.BatchesNumber,
                    settings.AuditLogCollectorSettings.NumberOfRequestsInASingleBatch,
                    settings.AuditLogCollectorSettings.MinimalAuditLogRequestInterval);

            var batchingPolicySettings = new BatcherPolicySettings
            {
                NextLinkWaitTime = settings.AuditLogCollectorSettings.MinimalNextPageQueryWaitTime
            };

            if (settings.AuditLogCollectorSettings.TrustMinimalRetryAfterValueAuditLog)
            {
                batchingParameters.BatchingPolicy = new RetryAfterBatcherPolicy(
                    batchingPolicySettings
                        , settings.AuditLogCollectorSettings.MinimalRetryAfterValueWaitTime);
            }
            else
            {
                batchingParameters.BatchingPolicy = new DefaultBatcherPolicy(batchingPolicySettings);
            }
            return batchingParameters;
        }

        private static void LogCollectionError(ILogger logger, string error, string scopeName)
        {
            // The same error template as in the Teams workflow, but tagged with the general
            // collector event source.
            var record =
                new ServiceRecord(
                    string.Format(Resources.Resources.AzureAuditDataCollectionError,
                                  error), scopeName, Status.Error, CollectorResources.EventSource);
            logger.LogRecord(record);
        }

        /// <summary>
        /// Replaces the exception text with the validator's message for the account's user name, so
        /// the record shows that message rather than the raw authentication error.
        /// </summary>
        private static void LogConnectentionError(ILogger logger, string error, ScopeCommonSettings scopeSettings)
        {
            var record =
                new ServiceRecord(
                    string.Format(Resources.Resources.AzureAuditDataCollectionError,
                                  MsGraphAuditLogValidator.GetUserValidationMessage(scopeSettings.AccountInfo.UserName)), scopeSettings.Name, Status.Error, CollectorResources.EventSource);
            logger.LogRecord(record);
        }
    }
}
