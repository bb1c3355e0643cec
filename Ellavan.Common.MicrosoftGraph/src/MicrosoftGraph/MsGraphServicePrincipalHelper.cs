/*
 * Resolves service principals by application id and looks up permission ids on a resource
 * principal. It also lists, creates, updates and deletes app role assignments and OAuth2
 * delegation grants through MsGraphObjectsApi. For the write methods, an empty ObjectId on the
 * passed object selects Create, and a set ObjectId selects Update or Delete on the path with that
 * id appended. A static table turns known application ids into readable names; the shown code only
 * reads it.
 */
using Ellavan.Common.AzureApi;
using Ellavan.Common.MicrosoftGraph.MsGraphDataModel;
using Ellavan.Common.MicrosoftGraph.Permissions;
using Ellavan.Common.MicrosoftGraph.Constants;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Common.MicrosoftGraph.ObjectsApi;

namespace Ellavan.Common.MicrosoftGraph
{
    public class MsGraphServicePrincipalHelper
    {
        /// <summary>
        /// Keys are application ids from MicrosoftGraphAppId and values are display names. It is
        /// shared by all callers and only read by GetServicePrincipalName.
        /// </summary>
        private static Dictionary<string, string> _azureServicePrincipals = new Dictionary<string, string>{
            { MicrosoftGraphAppId.Aad, "MS Azure AD" },
            { MicrosoftGraphAppId.Onedrive, "Microsoft OneDrive API" },
            { MicrosoftGraphAppId.Exchange, "Microsoft Exchange Online" },
            { MicrosoftGraphAppId.SharePoint, "Microsoft SharePoint Online Client Extensibility Web Application Principal" },
            { MicrosoftGraphAppId.MsGraph, "Microsoft Graph" }
        };

        /// <summary>Returns resource permission GUID required by client application</summary>
        public static string GetResourcePermissionId(IGraphApiConnection conn, string resourceAppId, 
                string permissionCode, PermissionType permissionType, out string displayName, out string resourceSvcId)
        {
            // The principal must be found. Its DisplayName and ObjectId are read before the
            // permission lookup, so both out values are set from it.
            var resourceServicePrincipal = GetServicePrincipalByAppId(conn, resourceAppId);
            displayName = resourceServicePrincipal.DisplayName;
            resourceSvcId = resourceServicePrincipal.ObjectId;
            return GetResourcePermissionId(resourceServicePrincipal, permissionCode, permissionType);
        }

        public static string GetServicePrincipalName(string servicePrincipalId)
        {
            // Unknown ids are returned unchanged: an id not in the table comes back as the same
            // string. A null id makes ContainsKey throw.
            return _azureServicePrincipals.ContainsKey(servicePrincipalId) ? _azureServicePrincipals[servicePrincipalId] : servicePrincipalId;
        }

        public static MsGraphServicePrincipal GetServicePrincipalByAppId(IGraphApiConnection conn, string appId)
        {
            var svcPrincipal = new MsGraphObjectsApi<MsGraphServicePrincipal>()
                .GetByEqualFilter(conn, @"$filter=appId eq ", appId);
            return svcPrincipal;
        }

        public static string GetResourcePermissionId(MsGraphServicePrincipal resourceServicePrincipal, string permissionCode, PermissionType permissionType)
        {
            // Application permissions are looked up in AppRoles and delegated ones in
            // Oauth2PermissionScopes. Both are matched on Value ignoring case, so "user.read"
            // finds "User.Read".
            if (permissionType == PermissionType.Role)
            {
                // A null principal or collection, or no match, gives null. Two entries with the
                // same Value make SingleOrDefault throw.
                var role = resourceServicePrincipal?.AppRoles?.SingleOrDefault(
                    a => string.Compare(a.Value, permissionCode, StringComparison.OrdinalIgnoreCase) == 0);
                return role?.ObjectId;
            }
            var deleg = resourceServicePrincipal?.Oauth2PermissionScopes?.SingleOrDefault(
                a => string.Compare(a.Value, permissionCode, StringComparison.OrdinalIgnoreCase) == 0);
            return deleg?.ObjectId;
        }

        public static IEnumerable<MsGraphOAuth2PermissionGrant> GetServicePrincipalsDelegationGrants(IGraphApiConnection conn, MsGraphServicePrincipal svc)
        {
            // Grants live in a top-level collection, so the query is built on that collection
            // with clientId set to the principal's object id.
            var filter = $"v1.0/oauth2PermissionGrants?$filter=clientId eq '{svc.ObjectId}'";
            var delegation = new MsGraphObjectsApi<MsGraphOAuth2PermissionGrant>();
            // This GetAll overload receives the full relative query instead of the type's default
            // collection path.
            return delegation.GetAll(conn, filter);
        }
        public static IEnumerable<MsGraphAppRoleAssignment> GetServicePrincipalAppRoleAssignments(IGraphApiConnection conn, MsGraphServicePrincipal svc)
        {
            // The principal's own assignments are listed under its appRoleAssignments collection.
            var filter = $"{svc.RelativePath}/{svc.ObjectId}/appRoleAssignments";
            var roleAssignement = new MsGraphObjectsApi<MsGraphAppRoleAssignment>();
            // The path is built from the principal's RelativePath and ObjectId, so svc must have
            // both set.
            return roleAssignement.GetAll(conn, filter);
        }

        public static MsGraphAppRoleAssignment UpdateServicePrincipalsRoleAssignment(IGraphApiConnection conn, MsGraphServicePrincipal svc, MsGraphAppRoleAssignment roleAssignment)
        {
            // appRoleAssignedTo lists assignments made to this principal as the resource. For
            // ObjectId S and assignment id A, an update goes to
            // RelativePath/S/appRoleAssignedTo/A.
            var availableAssignmentsFilter = $"{svc.RelativePath}/{svc.ObjectId}/appRoleAssignedTo";
            MsGraphObjectsApi<MsGraphAppRoleAssignment> asssignApi = new MsGraphObjectsApi<MsGraphAppRoleAssignment>();
            if (string.IsNullOrEmpty(roleAssignment.ObjectId))
            {
                // A new assignment is returned as created by the API, so the caller receives the
                // object with its server-assigned id.
                return asssignApi.Create(conn, roleAssignment, availableAssignmentsFilter);
            }
            // For an update the passed object itself is returned, not a copy re-read from the
            // server.
            asssignApi.Update(conn, roleAssignment, availableAssignmentsFilter + '/'+roleAssignment.ObjectId);
            return roleAssignment;
        }

        public static void RemoveServicePrincipalsRoleAssignment(IGraphApiConnection conn, MsGraphServicePrincipal svc, MsGraphAppRoleAssignment roleAssignment)
        {
            var availableAssignmentsFilter = $"{svc.RelativePath}/{svc.ObjectId}/appRoleAssignedTo";
            MsGraphObjectsApi<MsGraphAppRoleAssignment> asssignApi = new MsGraphObjectsApi<MsGraphAppRoleAssignment>();
            // An assignment without an id has nothing to delete on the server, so the call returns
            // without a request.
            if (string.IsNullOrEmpty(roleAssignment.ObjectId))
            {
                return;
            }
            asssignApi.Delete(conn, availableAssignmentsFilter + '/' + roleAssignment.ObjectId);
        }

        public static MsGraphOAuth2PermissionGrant UpdateServicePrincipalsDelegationGrants(IGraphApiConnection conn, MsGraphServicePrincipal svc, MsGraphOAuth2PermissionGrant authGrant)
        {
            // Grants are addressed in the top-level collection, so svc is not part of the path. An
            // update for grant G goes to v1.0/oauth2PermissionGrants/G.
            var availableAssignmentsFilter = "v1.0/oauth2PermissionGrants";
            var api = new MsGraphObjectsApi<MsGraphOAuth2PermissionGrant>();
            if (string.IsNullOrEmpty(authGrant.ObjectId))
            {
                return api.Create(conn, authGrant, availableAssignmentsFilter);
            }
            api.Update(conn, authGrant, availableAssignmentsFilter + '/' + authGrant.ObjectId);
            return authGrant;
        }

        public static void RemoveServicePrincipalsDelegationGrants(IGraphApiConnection conn, MsGraphServicePrincipal svc, MsGraphOAuth2PermissionGrant authGrant)
        {
            var availableAssignmentsFilter = "v1.0/oauth2PermissionGrants";
            MsGraphObjectsApi<MsGraphOAuth2PermissionGrant> api = new MsGraphObjectsApi<MsGraphOAuth2PermissionGrant>();
            // As with role assignments, a grant without an id is left alone and no request is
            // sent.
            if (string.IsNullOrEmpty(authGrant.ObjectId))
            {
                return;
            }
            api.Delete(conn, availableAssignmentsFilter + '/' + authGrant.ObjectId);
        }
    }
}
