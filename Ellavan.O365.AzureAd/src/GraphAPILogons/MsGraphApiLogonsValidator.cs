/*
 * Checks sign-in log prerequisites for a scope through Microsoft Graph by giving the
 * LogonsValidator base a Graph connection and a role and license check. Both constructors build
 * the connection before the base constructor runs. One wraps a supplied authenticated client, and
 * the other first creates a client from the scope settings, default connection settings and the
 * endpoint config. Validate passes the stored scope settings to the base Validate. IsInRole hands
 * the role and license check to MsGraphSignInReportPrerequisiteChecker, which fills both out
 * flags.
 */
using System.Collections.Generic;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.O365.AzureAd.AzureAdHelper;

namespace Ellavan.O365.AzureAd.GraphAPILogons
{
    internal class MsGraphApiLogonsValidator : LogonsValidator, IValidator
    {
        private readonly ScopeCommonSettings scopeSettings;

        public MsGraphApiLogonsValidator(IAuthenticatedClient client, ScopeCommonSettings settings, ApiEndpointConfig endpointConfig, string authenticationParameter = null)
          : base(MsGraphApiLogonsValidator.CreateConnection(client, endpointConfig))
        {
            this.scopeSettings = settings;
        }

        /// <summary>
        /// Client creation is done in a static helper because the base constructor arguments must
        /// be computed before the instance exists.
        /// </summary>
        public MsGraphApiLogonsValidator(ScopeCommonSettings settings, ApiEndpointConfig endpointConfig, string authenticationParameter = null)
          : base(MsGraphApiLogonsValidator.CreateConnection(settings, endpointConfig, authenticationParameter))
        {
            this.scopeSettings = settings;
        }

        public void Validate()
        {
            this.Validate(this.scopeSettings);
        }

        protected override bool IsInRole(
          IGraphApiConnection connection,
          string account,
          IEnumerable<string> roles,
          out bool hasRequiredRole,
          out bool hasRequiredLicense)
        {
            return MsGraphSignInReportPrerequisiteChecker.Check(connection, account, roles, out hasRequiredRole, out hasRequiredLicense);
        }

        private static GraphApiConnectionBase CreateConnection(IAuthenticatedClient client, ApiEndpointConfig endpointConfig)
        {
            // Both constructor paths end here, so every instance uses this one fixed
            // GraphApiVersion value.
            return new MsGraphApiConnection(client, endpointConfig, (GraphApiVersion)11);
        }

        private static GraphApiConnectionBase CreateConnection(ScopeCommonSettings settings, ApiEndpointConfig endpointConfig, string authenticationParameter)
        {
            return MsGraphApiLogonsValidator.CreateConnection(AuthenticatedClientManager.CreateAuthenticatedClient(settings, GraphApiConnectionSettings.Default(), endpointConfig, authenticationParameter, (AzureApplicationType)2), endpointConfig);
        }
    }
}
