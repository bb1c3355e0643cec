/*
 * Checks that an Azure application has been granted every directory role in a configured list. The
 * role names come either from the caller or from AzureApplicationRoleNames for an application
 * type. Verify reads two lists through Microsoft Graph beta: the roles assigned to the application
 * and all directory roles. It then matches them by object id and throws with the names of any
 * roles that are missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Ellavan.Common.AzureApiHelper
{
    using Ellavan.Common.AzureAd;
    using Ellavan.Common.AzureApi;
    using Ellavan.Common.AzureApi.Common;
    using Ellavan.Common.AzureApi.GraphApi;
    using Ellavan.Common.MicrosoftGraph;
	using Ellavan.Common.MicrosoftGraph.Models;

    public class RoleRequirementVerifier : IApplicationRequirementVerifier
    {
        private readonly List<string> _roles = new List<string>();

        private readonly ApiEndpointConfig _endpointConfig;

        public RoleRequirementVerifier(IEnumerable<string> roles, ApiEndpointConfig apiEndpointConfig)
        {
            _roles.AddRange(roles);
            _endpointConfig = apiEndpointConfig;
        }

        public RoleRequirementVerifier(AzureApplicationType type, ApiEndpointConfig apiEndpointConfig)
        {
            _roles.AddRange(AzureApplicationRoleNames.GetRoles(type));
            _endpointConfig = apiEndpointConfig;
        }

        public void Verify(IAuthenticatedClient client, string appId)
        {
            var invalidRoles = new List<string>();
            var ok = true;
            ICollection<Guid> appliedRoles;
            IEnumerable<MsGraphDirectoryRole> allRoles;
            try
            {
                var connection = new MsGraphApiConnection(client, _endpointConfig, Ellavan.Common.AzureApi.Common.GraphApiVersion.MsGraphBeta);
                appliedRoles = MsGraphRoleManager.GetApplicationRoles(connection, appId).Select(e => new Guid(e.ObjectId)).ToList();
                // Directory roles are picked by display name, ignoring case. A configured name
                // that matches no directory role is never reported as missing.
                allRoles = MsGraphRoleManager.GetAllRoles(connection).Where(e => _roles.Contains(e.displayName, StringComparer.OrdinalIgnoreCase));
            }
			catch (Exception ex)
			{
					// If Graph cannot be reached, the error is only traced and Verify returns
					// without throwing, so the application passes the check.
					Trace.TraceError(@"Unable to access Microsoft Graph: " + ex.Message + @"" + ex.StackTrace);
                return;
            }

            foreach (var role in allRoles)
            {
                // Ids are compared as parsed Guids rather than strings, so differences in letter
                // case or brace format do not cause a mismatch.
                if (!appliedRoles.Contains(new Guid(role.ObjectId)))
                {
					invalidRoles.Add(role.displayName);
                    ok = false;
                }
            }

            if (!ok)
            {
                // The message names the appId and the missing roles joined by commas, for example
                // "Role A,Role B".
                throw new AzureApplicationException(string.Format(Ellavan.Common.AzureApi.Resources.AzureAPIResources.AzureApplicationLacksRolesError, appId, String.Join(@",", invalidRoles)));
            }
        }
    }
}
