/*
 * Chooses how admin audit events are collected for one Exchange Online scope item and builds the
 * executor that does the work. When the license check fails it returns null. Otherwise it loads
 * the collector settings through ExchangeOnlineCollectorsSettingsProvider.ProvideAndSave, which
 * may write them on first use, and the collection type decides the path. UnifiedAuditLogOnly
 * builds a management API executor: its collected types are narrowed to Admin, plus Owa when
 * enabled, and it uses an authenticated client whose tenant name is written to tenant metadata
 * storage and also keys the bookmark provider. Any other type gets the admin audit log executor,
 * which is tied to a status file.
 */
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ConfigurationDataModel;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.ManagementApi.Converter;
using Ellavan.O365.CloudServices.TenantMetadata;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using Ellavan.O365.ExchangeOnline.AdminAuditLogProvider;
using Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers;
using Ellavan.O365.ExchangeOnline.StorageItems;
using Ellavan.O365.MailboxAudit.ConfigurationServerHelpers;
using Ellavan.O365.ExchangeReportingLibrary.Helpers;
using Ellavan.O365.CloudServices.DataCollectionSettings;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.O365.ExchangeOnline
{
	public class AdminAuditLogScopeItemWorkflow : ExchangeOnlineScopeItemWorkflow
	{
		/// <summary>Lost from the tree: the base class's constructor (as 111's RealTimeScopeItemWorkflow).</summary>
		public AdminAuditLogScopeItemWorkflow(ExchangeOnlineWorkflowConfiguration configuration) : base(configuration)
		{
		}

		protected override SynchronizedExecutor CreateExecutor()
		{
			if (new LicenseVerifier().CheckLicense(ExchangeOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid))
			{
				// The settings can be rewritten here, for example when Modern credentials turn a
				// combined type into UnifiedAuditLogOnly, so the branch below sees the saved
				// value.
				ExchangeOnlineCollectorSettings exchangeOnlineCollectorSettings = ExchangeOnlineCollectorsSettingsProvider.ProvideAndSave(base.WorkflowConfiguration.Configuration.ScopeSettings, base.WorkflowConfiguration.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
				
				if (exchangeOnlineCollectorSettings.AuditLogDataCollectionType == AuditLogDataCollectionType.UnifiedAuditLogOnly) {

					MaapiExchangeSettings exchangeWorkflowMaapiSettings = new MaapiExchangeSettings(
						base.WorkflowConfiguration.Configuration.CommonSettings,
						base.WorkflowConfiguration.Configuration.ScopeSettings,
						base.WorkflowConfiguration.Configuration.AuditSystemSettings
					);

					// Clearing first drops whatever types the settings constructor filled in, so
					// only Admin, and Owa when enabled, are collected.
					exchangeWorkflowMaapiSettings.CollectedTypes.Clear();
					exchangeWorkflowMaapiSettings.CollectedTypes.Add(ExchangeEventOrigin.Admin);

					// A separate configuration is read for the same container and scope item, and
					// only its AuditSystemSettings.Enabled flag decides whether Owa events are
					// added.
					if (new NombaOnlineConfigurationProvider(WorkflowConfiguration.ContainerId, WorkflowConfiguration.ScopeItemId).GetConfiguration().AuditSystemSettings.Enabled)
					{
						exchangeWorkflowMaapiSettings.CollectedTypes.Add(ExchangeEventOrigin.Owa);
					}

					AdminAuditLogRepositoryPathManager aalRepositoryPathManager = new AdminAuditLogRepositoryPathManager(base.WorkflowConfiguration.Configuration.ScopeSettings.Id, base.WorkflowConfiguration.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath);

					var apiEndpointConfig = ApiEndpointConfigFactory.Create(WorkflowConfiguration.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath, WorkflowConfiguration.ScopeItemId);
					var repositoryPathManager = RepositoryPathManager.GetAzureAdRepositoryPathManager();
					// The client's TenantName is used twice below, as the stored organizational
					// unit and as the bookmark provider's key.
					var client = AuthenticatedClientManager.CreateAuthenticatedClient(
						exchangeWorkflowMaapiSettings.ScopeSettings,
						GraphApiConnectionSettings.Default(),
						apiEndpointConfig,
						repositoryPathManager.GetConnectionCacheFile(),
						AzureApplicationType.Default
					);

					// The using block disposes the storage as soon as the tenant name has been
					// written under the admin audit log repository path.
					using (var tenantMetadataStorage = TenantMetadataStorage.Create(WorkflowConfiguration.Configuration.ScopeSettings.Id, aalRepositoryPathManager.GetRepositoryPath()))
					{
						tenantMetadataStorage.Write(new TenantMetadataContainer { OrganizationalUnit = client.TenantName });
					}

					var eventProvider = new MaapiExchangeEventBookmarkProvider(client.TenantName, WorkflowConfiguration.Configuration.ScopeSettings.Id);

					return new MaapiLogWorkflowExecutor(exchangeWorkflowMaapiSettings, eventProvider, WorkflowConfiguration.Logger);
				}
				// Every type other than UnifiedAuditLogOnly, including
				// UnifiedAuditLogAndAdminAuditLog, takes this path.
				AdminAuditLogRepositoryPathManager repositoryManager = new AdminAuditLogRepositoryPathManager(
					base.WorkflowConfiguration.Configuration.ScopeSettings.Id, 
					base.WorkflowConfiguration.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
				return new AdminAuditLogWorkflowExecutor(base.WorkflowConfiguration.Configuration, base.WorkflowConfiguration.Logger, repositoryManager.GetAALStatusFileName());
			}
			// Without a license there is no executor, and the caller receives null.
			return null;
		}
	}
}
