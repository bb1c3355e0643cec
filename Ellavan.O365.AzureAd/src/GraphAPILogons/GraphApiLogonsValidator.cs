/*
 * Checks that the account used for Graph sign-in reports has the needed roles and consent, and
 * supplies the connection and role check to the shared LogonsValidator logic. One constructor
 * takes a ready authenticated client. The other builds a client from the scope settings, endpoint
 * config and optional account name for the GraphApi application type. Validate runs the base check
 * against the scope stored at construction and throws when it fails.
 */
using System.Collections.Generic;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.GraphApi.GraphReports.SignInsReport;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.O365.AzureAd.AzureAdHelper;

namespace Ellavan.O365.AzureAd.GraphAPILogons
{
    internal class GraphApiLogonsValidator : LogonsValidator, IValidator
    {
        private readonly ScopeCommonSettings _scope;

        public GraphApiLogonsValidator(IAuthenticatedClient authClient, ScopeCommonSettings scope, ApiEndpointConfig config) 
            : base(CreateConnection(authClient, config))
        {
            this._scope = scope;
        }

        public GraphApiLogonsValidator(ScopeCommonSettings scope, ApiEndpointConfig config, string accountUserName = null)
            : base(CreateConnection(scope, config, accountUserName))
        {
            this._scope = scope;
        }

        public void Validate()
        {
            this.Validate(this._scope);
        }

        protected override bool IsInRole(IGraphApiConnection conn, string userID, IEnumerable<string> requiredRoles, out bool isPresentInEveryRequiredRole, out bool isEveryRequiredRoleGranted)
        {
            // The role and consent flags come straight from the sign-in report prerequisite
            // checker.
            return MsGraphSignInReportPrerequisiteChecker.Check(conn, userID, requiredRoles, out isPresentInEveryRequiredRole, out isEveryRequiredRoleGranted);
        }

        /// <summary>
        /// This is static because the connection must exist before the base constructor runs, when
        /// no instance is available yet.
        /// </summary>
        private static GraphApiConnectionBase CreateConnection(IAuthenticatedClient authClient, ApiEndpointConfig config)
        {
            return new GraphApiConnection(authClient, config);
        }

        private static GraphApiConnectionBase CreateConnection(ScopeCommonSettings scope, ApiEndpointConfig config, string accountUserName)
        {
            return CreateConnection(AuthenticatedClientManager.CreateAuthenticatedClient(scope, GraphApiConnectionSettings.Default(), config, accountUserName, AzureApplicationType.GraphApi), config);
        }
    }
}
