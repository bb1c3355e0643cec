// Written from its callers (120 ServiceHelper, 102 MsGraphConnectionFactory, 126
// GraphAPITokenRequestFactory): the user-and-password counterpart of ModernAuthConnectionFactory.
// It signs the user in through a well-known client application, finds (or registers) the
// application the metadata names, runs the metadata's verifiers, and connects as the user through
// that application.
using System;
using System.Linq;
using System.Security;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.MicrosoftGraph;

using MsGraphDataModel = Ellavan.Common.MicrosoftGraph.MsGraphDataModel;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    public static class BasicAuthConnectionFactory
    {
        /// <summary>
        /// With a cache file, the tenant and application ids found before are read from it (and
        /// written to it after a lookup), so the lookup runs once per user and application.
        /// </summary>
        public static MsGraphCloudConnection Connect(string userName, SecureString password, MsGraphApplicationMetadata metadata, ApiEndpointConfig apiEndpointConfig = null, string cacheFile = null)
        {
            if (metadata == null)
                throw new ArgumentNullException(nameof(metadata));

            var appUri = metadata.GetRedirectUri();
            string appId = null;
            string tenantId = null;
            if (!MsGraphFileCacheUtils.TryReadFileCache(cacheFile, userName, ref appId, ref tenantId, appUri))
            {
                var graphConnectionFactory = new MsGraphApiConnectionFactory();
                if (!new MsGraphWellKnownConnectionCreator(graphConnectionFactory, apiEndpointConfig).TryGetWellKnownConnection(userName, password, false, out IAuthenticatedClient userClient))
                    throw new InvalidOperationException("Cannot sign in as '" + userName + "' through any well-known client application.");

                var graphConnection = graphConnectionFactory.GetGraphApiConnection(userClient, apiEndpointConfig);
                var applications = new MsGraphObjectsApi<MsGraphDataModel.MsGraphApplication>();
                var displayName = metadata.GetDisplayName();
                var application = applications.GetAll(graphConnection).FirstOrDefault(a => string.Equals(a.displayName, displayName, StringComparison.OrdinalIgnoreCase))
                    ?? applications.Create(graphConnection, new MsGraphDataModel.MsGraphApplication(displayName));
                appId = application.appId;
                tenantId = TenantHelper.GetTenantId(graphConnection);

                // Authorization verifiers run before requirement verifiers, as in ModernAuthConnectionFactory.
                foreach (var authorizationVerifier in metadata.AuthorizationVerifiers)
                    authorizationVerifier.Verify(graphConnection, appId);
                foreach (var requirementVerifier in metadata.RequirementVerifiers)
                    requirementVerifier.Verify(graphConnection, appId);

                if (!string.IsNullOrEmpty(cacheFile))
                    MsGraphFileCacheUtils.UpdateFileCacheRecord(cacheFile, userName, tenantId, appId, appUri);
            }

            var authorizationProvider = new UserAuthorizationProvider(tenantId, appId, userName, password, apiEndpointConfig);
            return new MsGraphCloudConnection(tenantId, appId, authorizationProvider, apiEndpointConfig);
        }
    }
}
