/*
 * Decides which audit log sources a tenant's Exchange Online collector uses and stores that
 * choice. The tenant metadata supplies the organizational unit that, together with the repository
 * path, locates the stored settings. When nothing is stored, a new value is derived and saved;
 * when settings are stored, they are only corrected for Modern credentials.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.O365.CloudServices.DataCollectionSettings;
using Ellavan.O365.CloudServices.TenantMetadata.Types;
using Ellavan.O365.CloudServices.TenantMetadata;
using Ellavan.O365.CloudServices.TenantMetadata.AmStorageHelper;
using Ellavan.O365.CloudServices.TenantMetadata.TenantMetadataConfigurationFile;
using Ellavan.O365.ExchangeAuditServices.DomainMetadata;

namespace Ellavan.O365.ExchangeReportingLibrary.Helpers
{
	public static class ExchangeOnlineCollectorsSettingsProvider
	{
		public static ExchangeOnlineCollectorSettings ProvideAndSave(ScopeCommonSettings scopeSettings, string shortTermRepositoryPath)
		{
			var metadataContainer = TenantMetadataContainerProvider.GetTenantMetadataContainer(scopeSettings, shortTermRepositoryPath);
			var settingsManager = new ExchangeOnlineCollectorSettingsManager(shortTermRepositoryPath, metadataContainer.OrganizationalUnit);

			ExchangeOnlineCollectorSettings settings;
			// On a failed load, settings holds whatever TryLoad put in its out parameter, and the
			// type is changed only by the two checks below.
			if (!settingsManager.TryLoad(out settings))
			{
				if (AuditLogFilesChecker.HasAuditLogFiles(scopeSettings.Id, shortTermRepositoryPath))
				{
					settings.AuditLogDataCollectionType = AuditLogDataCollectionType.UnifiedAuditLogAndAdminAuditLog;
				}

				// This check runs after the file check, so it overrides it: Modern credentials
				// plus existing audit log files still give UnifiedAuditLogOnly.
				if (scopeSettings.CredentialsType == CredentialsType.Modern)
				{
					settings.AuditLogDataCollectionType = AuditLogDataCollectionType.UnifiedAuditLogOnly;
				}
				settingsManager.Save(settings);

				return settings;
			}

			// For stored settings only the combined type is downgraded, and the save happens only
			// when something changed. A Modern scope can therefore never leave this method with
			// UnifiedAuditLogAndAdminAuditLog.
			if (scopeSettings.CredentialsType == CredentialsType.Modern && settings.AuditLogDataCollectionType == AuditLogDataCollectionType.UnifiedAuditLogAndAdminAuditLog)
			{
				settings.AuditLogDataCollectionType = AuditLogDataCollectionType.UnifiedAuditLogOnly;
				settingsManager.Save(settings);
			}

			return settings;
		}
	}
}
