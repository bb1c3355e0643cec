// Written from its callers (ApplicationFactory, ConnectionFactory; 050's MsGraphWellKnownConnectionCreator
// reads WellKnownConnectionUtils): a user connection through one of Microsoft's public client
// applications, used before the tool's own application exists.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public static class WellKnownConnectionUtils
    {
        /// <summary>Public client ids of Azure Active Directory PowerShell and Azure PowerShell, tried in this order.</summary>
        public static readonly IReadOnlyList<string> InternalClientIDs = new[]
        {
            "1b730954-1685-4b74-9bfa-709e2da9af6a",
            "1950a258-227b-4e31-a9cf-717495945fc2"
        };
    }

    public class WellKnownConnectionCreator
    {
        private readonly IGraphApiConnectionFactory _graphConnectionFactory;
        private readonly ApiEndpointConfig _apiEndpointConfig;
        private readonly IConnectionCreator _creator;

        public WellKnownConnectionCreator(IGraphApiConnectionFactory graphConnectionFactory, ApiEndpointConfig apiEndpointConfig, IConnectionCreator creator = null)
        {
            _graphConnectionFactory = graphConnectionFactory;
            _apiEndpointConfig = apiEndpointConfig;
            _creator = creator ?? new ConnectionCreator(apiEndpointConfig);
        }

        /// <summary>
        /// Tries each public client until one signs in and reads the organization. A critical error
        /// (bad credentials, no network, timeout) and a user who is not a global administrator (when
        /// checkAdminRole is set) end the search with that exception; false when no client worked.
        /// </summary>
        public bool TryGetWellKnownConnection(string userName, SecureString userPwd, bool checkAdminRole, out IAuthenticatedClient cloudConnection)
        {
            cloudConnection = null;
            string tenant = TenantUtils.ExctractTenantFromUserName(userName);
            foreach (var clientId in WellKnownConnectionUtils.InternalClientIDs)
            {
                try
                {
                    var client = _creator.CreateConnection(tenant, clientId, userPwd, userName);
                    ConnectionTestUtils.TestConnection(_graphConnectionFactory.GetGraphApiConnection(client, _apiEndpointConfig));
                    if (checkAdminRole)
                    {
                        VerifyGlobalAdministrator(new MsGraphApiConnection(client, _apiEndpointConfig), userName);
                    }
                    cloudConnection = client;
                    return true;
                }
                catch (Exception e)
                {
                    if (e is UserNotGlobalAdminException || ConnectionFactoryErrorHelper.IsCriticalException(e))
                    {
                        throw;
                    }
                    Trace.TraceInformation($"WellKnownConnectionCreator: client {clientId} failed, trying the next one: {e.Message}");
                }
            }
            return false;
        }

        private static void VerifyGlobalAdministrator(MsGraphApiConnection connection, string userName)
        {
            var userRoles = MsGraphRoleManager.GetUserRoles(connection, userName);
            if (!userRoles.Any(r => string.Equals(r.displayName, "Global Administrator", StringComparison.OrdinalIgnoreCase)
                                    || string.Equals(r.displayName, "Company Administrator", StringComparison.OrdinalIgnoreCase)))
            {
                throw new UserNotGlobalAdminException(userName);
            }
        }
    }
}
