/*
 * Scope-item workflow that creates a Management API executor from its configuration, with
 * collector settings loaded from the scope's short-term archive path.
 */
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;

namespace Ellavan.O365.AzureAd.Workflow
{
	public class ManagementApiScopeItemWorkflow : AzureAdScopeItemWorkflow
	{
		public ManagementApiScopeItemWorkflow(System.Guid containerId, System.Guid scopeItemId)
			: base(new AzureAdWorkflowConfiguration(containerId, scopeItemId))
		{
		}

		protected override SynchronizedExecutor CreateExecutor()
		{
			var licenseVerifier = new LicenseVerifier();
			// A failed license check for the Azure AD audited system makes this return null, so no
			// executor is created and no settings are loaded.
			if (licenseVerifier.CheckLicense(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid) == false)
				return null;

			var settings = AzureAdCollectorSettingsManager.GetSettings(
				WorkflowConfiguration.Configuration.ScopeSettings.Id,
				WorkflowConfiguration.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath);

			return new ManagementApiWorkflowExecutor(WorkflowConfiguration.Configuration, settings, WorkflowConfiguration.Logger);
		}
	}
}
