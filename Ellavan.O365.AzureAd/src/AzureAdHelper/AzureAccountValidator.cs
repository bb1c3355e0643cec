// Lost from the tree; written from its callers (InitialContainerWorkflow, SummaryContainerWorkflow,
// TeamsValidationWorkflowManager): validates that the scope item's account connects to Microsoft
// Graph with the given application, and gives the tenant name it resolves to (TenantScopeValidator
// compares against it). Here the connection fails at run time and the validator throws.
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApiHelper;

namespace Ellavan.O365.AzureAd.AzureAdHelper
{
    public class AzureAccountValidator : IValidator
    {
        private readonly ScopeCommonSettings scopeSettings;
        private readonly AzureApplicationType applicationType;
        private readonly ApiEndpointConfig apiEndpointConfig;
        private readonly string cacheFile;
        private IAuthenticatedClient client;

        public AzureAccountValidator(ScopeCommonSettings scopeSettings, AzureApplicationType applicationType, ApiEndpointConfig apiEndpointConfig, string cacheFile)
        {
            this.scopeSettings = scopeSettings;
            this.applicationType = applicationType;
            this.apiEndpointConfig = apiEndpointConfig;
            this.cacheFile = cacheFile;
        }

        /// <summary>Throws when the account cannot connect.</summary>
        public void Validate()
        {
            GetClient();
        }

        public string GetTenantName()
        {
            return GetClient().TenantName;
        }

        private IAuthenticatedClient GetClient()
        {
            return this.client ?? (this.client = AuthenticatedClientManager.CreateAuthenticatedClient(
                this.scopeSettings, GraphApiConnectionSettings.Default(), this.apiEndpointConfig, this.cacheFile, this.applicationType));
        }
    }
}
