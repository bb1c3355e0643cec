/*
 * Assembles the Management API collection workflow for one scope as two work items: tenant
 * resolution, then a synchronized action that collects Azure AD audit events and, if enabled,
 * Exchange events. Building the workflow already does network and disk work: it sets the process
 * connection limit, creates the authenticated client, writes tenant metadata and decides the
 * Exchange origins. The action reuses the client, endpoint configuration and origin list captured
 * at build time. Each collection stage runs its retention in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using Ellavan.AuditCoreHelpers;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi.ManagementApi;
using Ellavan.Common.NationalClouds;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.ManagementApi.Converter;
using Ellavan.O365.AzureAdResources;
using Ellavan.O365.CloudServices.DataCollectionSettings;
using Ellavan.O365.CloudServices.TenantMetadata;

namespace Ellavan.O365.AzureAd.Workflow
{
	internal class ManagementApiWorkflowManager
	{
		public static IWorkflow CreateWorkflow(AzureAdSettings settings, AzureAdCollectorSettings collectorSettings,
			ILogger logger)
		{
			Trace.TraceInformation("Creating ManagementAPI worker. Scope ID: {0}", settings.ScopeSettings.Id);

			// ServicePointManager.DefaultConnectionLimit is process-wide, so this changes the
			// limit for other HTTP work in the process too. The same value is passed to each
			// EventCollector.
			ServicePointManager.DefaultConnectionLimit = collectorSettings.ServicePointManagerConnectionLimit;

			var workflow = new Auditing.Workflow.Workflow();
			var repositoryPathManager = new RepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);

			var apiEndpointConfig = ApiEndpointConfigFactory.Create(repositoryPathManager.GetAuditSystemPath(), settings.ScopeSettings.Id);
			// This client's TenantName feeds the tenant metadata, the Exchange paths and bookmark
			// provider, and the synchronization key below.
			var authenticatedClient = AuthenticatedClientManager.CreateAuditSystemAuthenticatedClient(settings.ScopeSettings,
				collectorSettings.GraphApiConnectionSettings,
				apiEndpointConfig, repositoryPathManager.GetConnectionCacheFile());

			using (var tenantMetadataStorage = TenantMetadataStorage.Create(settings.ScopeSettings.Id, repositoryPathManager.GetBaseManagedObjectPath()))
			{
				var metadataContainer = new TenantMetadataContainer {OrganizationalUnit = authenticatedClient.TenantName};
				tenantMetadataStorage.Write(metadataContainer);
			}

			var exchangeOrigins = new Collection<ExchangeEventOrigin> { ExchangeEventOrigin.ExchangeOnline };

			// Stays false when the callback never runs, when the Exchange settings fail to load,
			// or when they select another collection type.
			var exchangeNombaCollected = false;
			CollectorPathsProviderHelper.ExecuteAction(provider =>
			{
				ExchangeOnlineCollectorSettings exchangeCollectorSettings;
				var exchangeCollectorSettingsManager = new ExchangeOnlineCollectorSettingsManager(
					provider.GetShortTermPath(new Guid(ExchangeDataCollectorSettingsConstants.ExchangeCollectorModuleId)),
					authenticatedClient.TenantName);

				if (exchangeCollectorSettingsManager.TryLoad(out exchangeCollectorSettings))
				{
					exchangeNombaCollected = exchangeCollectorSettings.AuditLogDataCollectionType == AuditLogDataCollectionType.ExchangeOnlineAuditLogApi;
				}
			});

			// Short-circuit evaluation means the mailbox audit lookup through the client happens
			// only when the Exchange collector uses the audit log API. Only then is Nomba added to
			// the origins given to MaapiExchangeFilter.
			if (exchangeNombaCollected && AzureAdHelper.MonitoringPlanSearcher.MailboxAuditConfigurationExists(authenticatedClient))
			{
				exchangeOrigins.Add(ExchangeEventOrigin.Nomba);
			}

			Action maapiExhangeAction = () =>
			{
				var auditLogPathManager = new AzureAdAuditLogRepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
				var azureAdBookmarkProvider = new MaapiAzureAdEventBookmarkProvider(auditLogPathManager.GetAuditLogPath());
				var azureAdRetentionManager = new MaapiEvtRetentionManager(new MaapiRepositoryManager(auditLogPathManager.GetAuditLogPath()));
				var azureAdEventProcessor = new AuditLogFileEventProcessor<MaapiAzureAdEvent>(
					auditLogPathManager.GetAuditLogPath(),
					SubscriptionType.AzureActiveDirectory,
					new MaapiAzureAdConverter(),
					azureAdBookmarkProvider,
					azureAdRetentionManager,
					new MaapiAzureAdEventFilter(settings.CollectedActionSettings, !collectorSettings.DisableManagedAPILogons));
				azureAdEventProcessor.Initialize();

				var eventCollector = new EventCollector(authenticatedClient, azureAdEventProcessor,
					collectorSettings.ServicePointManagerConnectionLimit,
					collectorSettings.UsePublisherIdentifierFeatureManagementApi, apiEndpointConfig);
				string[] errors;
				// Each error reported by CollectEvents becomes its own error record, while an
				// exception is traced and logged once. Retention runs in finally either way.
				// errors is read only when CollectEvents returns normally.
				try
				{
					eventCollector.CollectEvents(out errors);
					foreach (var error in errors)
					{
						LogEventProcessingError(logger, error, settings.ScopeSettings.Name);
					}
				}
				catch (Exception ex)
				{
					Trace.TraceError(string.Format("Azure AD audit log collection failed: {0}", ex));
					LogEventProcessingError(logger, ex.Message, settings.ScopeSettings.Name);
				}
				finally
				{
					azureAdEventProcessor.DoRetention();
				}

				// With Exchange auditing disabled, the action ends after the Azure AD stage and
				// its retention.
				if (!collectorSettings.ExchangeAuditEnabled)
				{
					return;
				}

				var exchangeFilter = new CompositeAuditLogEventFilter<MaapiExchangeEvent>(new List<IAuditLogEventFilter<MaapiExchangeEvent>>
				{
					new MaapiExchangeFilter(exchangeOrigins),
					new NonOwnerMaapiNombaFilter()
				});
				var exchangeBookmarkProvider = new MaapiAzureExchangeEventBookmarkProvider(settings.ScopeSettings.Id,
					settings.CommonSettings.AuditArchive.ShortTermArchivePath, authenticatedClient.TenantName);
				var exchangeTenantPathManager = new RepositoryExchangeTenantPathManager(settings.CommonSettings.AuditArchive.ShortTermArchivePath, authenticatedClient.TenantName);
				var exchangeAuditLogPathManager = new ExchangeAuditLogRepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
				// Exchange retention spans two repositories: the per-tenant short-term path that
				// the processor writes to, and the scope's Exchange audit log path.
				var exchangeRetentionManager = new MaapiEvtRetentionManager(new CompositeRepositoryManager(new List<IEventFileRepositoryManager>
				{
					new MaapiRepositoryManager(exchangeTenantPathManager.GetExchangeTenantShortTermPath()),
					new MaapiRepositoryManager(exchangeAuditLogPathManager.GetAuditLogPath())
				}));
				var exchangeEventProcessor = new AuditLogFileEventProcessor<MaapiExchangeEvent>(
					exchangeTenantPathManager.GetExchangeTenantShortTermPath(),
					SubscriptionType.Exchange,
					new MaapiExchangeConverter(),
					exchangeBookmarkProvider,
					exchangeRetentionManager,
					exchangeFilter);
				exchangeEventProcessor.Initialize();

				// A second collector for the Exchange processor replaces the first. Its error
				// handling matches the Azure AD stage.
				eventCollector = new EventCollector(authenticatedClient, exchangeEventProcessor,
					collectorSettings.ServicePointManagerConnectionLimit,
					collectorSettings.UsePublisherIdentifierFeatureManagementApi, apiEndpointConfig);
				try
				{
					eventCollector.CollectEvents(out errors);
					foreach (var error in errors)
					{
						LogEventProcessingError(logger, error, settings.ScopeSettings.Name);
					}
				}
				catch (Exception ex)
				{
					Trace.TraceError(string.Format("Exchange audit log collection failed: {0}", ex));
					LogEventProcessingError(logger, ex.Message, settings.ScopeSettings.Name);
				}
				finally
				{
					exchangeEventProcessor.DoRetention();
				}
			};

			// Uses the stored tenant name when present and resolves it through the client only
			// when that name is null or empty. The tenant file is written only when no tenant is
			// stored yet, so an existing entry is never overwritten.
			Action resolveTenantAction = () =>
			{
				var tenantResolver = new AccountTenantResolver(settings.ScopeSettings, repositoryPathManager.GetAuditSystemPath());
				var tenantName = tenantResolver.GetTenantName();
				if (string.IsNullOrEmpty(tenantName))
				{
					tenantName = tenantResolver.ResolveTenantName(authenticatedClient);
				}

				var managedObjectPath = new AzureAdAuditLogRepositoryPathManager(settings.ScopeSettings.Id,
					settings.CommonSettings.AuditArchive.ShortTermArchivePath).GetManagedObjectPath();
				var tenantStorage = new TenantStorage(Path.Combine(managedObjectPath, TenantStorage.DefaultFileName));
				if (tenantStorage.GetTenant() == null)
				{
					tenantStorage.SaveTenant(new Tenant { Name = tenantName });
				}
			};

			workflow.AddWorkItem(new ActionWorkItem(resolveTenantAction));
			// The collection action is wrapped in a SynchronizedWorkItem keyed by instance id and
			// tenant name. For tenant "tenantA" the key is the MaapiAzureExchangeInstanceId value
			// followed by "_tenantA", so scopes on the same tenant share one key, matching their
			// shared per-tenant Exchange paths.
			workflow.AddWorkItem(new SynchronizedWorkItem(new ActionWorkItem(maapiExhangeAction), AzureAdResources.CollectorResources.MaapiAzureExchangeInstanceId + "_" + authenticatedClient.TenantName, false));

			return workflow;
		}

		/// <summary>
		/// Formats the message into the AzureAuditDataCollectionError template and logs it with
		/// Error status. Every caller here passes the scope name as scopeId.
		/// </summary>
		private static void LogEventProcessingError(ILogger logger, string message, string scopeId)
		{
			var record = new ServiceRecord(string.Format(Resources.Resources.AzureAuditDataCollectionError, message), scopeId,
				Status.Error, CollectorResources.EventSource);

			logger.LogRecord(record);
		}
	}
}
