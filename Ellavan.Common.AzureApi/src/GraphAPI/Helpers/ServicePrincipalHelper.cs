/*
 * Looks up service principals and resolves the ids of their application roles and delegated
 * permissions. It also reads and writes a principal's app role assignments and delegation grants.
 * Lookups by appId go through GraphObjectsHelper.GetByEqualFilter, and each permission id is found
 * by a case-insensitive match on the permission's value. The update methods create an object when
 * its ObjectId is empty and otherwise update it in place.
 */
using System;
using Ellavan.Common.AzureApi.GraphApi.Models;
using System.Linq;
using System.Collections.Generic;

namespace Ellavan.Common.AzureApi.GraphApi.Helpers
{
    public class ServicePrincipalHelper
    {
        // Added from their callers (BaseApplicationInstaller): the tag that lists a principal among
        // the tenant's integrated apps, and the tenant-wide consent type.
        public const string SPN_TAG2 = "WindowsAzureActiveDirectoryIntegratedApp";
        public const string AllPrincipals = "AllPrincipals";

        /// <summary>
        /// Maps known resource ids to short names for display. GetServicePrincipalName only reads
        /// it.
        /// </summary>
        private static Dictionary<string, string> _resourceNameIdMap = new Dictionary<string, string>
        {
            { "b4e74841-8e56-480b-be8b-910348b18b4c", "exchange" },
            { "00000002-0000-0000-c000-000000000000", "windowsAzureActiveDirectory" },
            { "b2307a39-e878-458b-bc90-03bc578531d6", "sharepoint" },
            { "00000003-0000-0000-c000-000000000000", "msOnline" },
            { "00000009-0000-0000-c000-000000000000", "powerbi" }
        };

        public static string GetAppRolePermissionId(IGraphApiConnection conn, string appId, string permissionCode)
        {
            var svc = GetByAppId(conn, appId);
            return GetAppRolePermissionId(svc, permissionCode);
        }

        public static string GetServicePrincipalName(string servicePrincipalId)
        {
            // An id not in the map is returned unchanged. A null id throws ArgumentNullException
            // from Dictionary.ContainsKey.
            return _resourceNameIdMap.ContainsKey(servicePrincipalId) ? _resourceNameIdMap[servicePrincipalId]
                : servicePrincipalId;
        }

        public static ServicePrincipal GetByAppId(IGraphApiConnection conn, string appId)
        {
            // The filter is on the principal's appId property, compared for equality with the
            // given value.
            var equestExpression = "appId";
            return GraphObjectsHelper.GetByEqualFilter<ServicePrincipal>(conn, equestExpression, appId);
        }

        #region GetAppRolePermissionId Overloads

        public static string GetAppRolePermissionId(ServicePrincipal svc, string permissionCode)
        {
            // A null principal or a null appRoles list yields null. If more than one role matches,
            // SingleOrDefault throws InvalidOperationException, and this overload does not catch
            // it.
            var permission = svc?.appRoles?.SingleOrDefault(x => string.Compare(x.value, permissionCode, StringComparison.OrdinalIgnoreCase) == 0);
            return permission?.id;
        }

        /// <summary>
        /// The catch turns any failure into null. This covers a null sequence, several principals
        /// with the same appId, or several matching roles.
        /// </summary>
        public static string GetAppRolePermissionId(IEnumerable<ServicePrincipal> svcPrincipals, string appId, string permissionCode)
        {
            try
            {
                // The appId match is case-insensitive. A principal that is missing passes null on,
                // and the result is then null.
                var svc = svcPrincipals.SingleOrDefault(x => string.Compare(x.appId, appId, StringComparison.OrdinalIgnoreCase) == 0);
                return GetAppRolePermissionId(svc, permissionCode);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        public static string GetDelegatePermissionId(IGraphApiConnection conn, string appId, string permissionCode)
        {
            var svc = GetByAppId(conn, appId);
            return GetDelegatePermissionId(svc, permissionCode);
        }

        #region GetDelegatePermissionId Overloads

        /// <summary>
        /// Works like the app role lookup, but searches the principal's oauth2Permissions, which
        /// are its delegated scopes.
        /// </summary>
        private static string GetDelegatePermissionId(ServicePrincipal svc, string permissionCode)
        {
            var permission = svc?.oauth2Permissions?.SingleOrDefault(x => 
                string.Compare(x.value, permissionCode, StringComparison.OrdinalIgnoreCase) == 0);
            return permission?.id;
        }

        public static string GetDelegatePermissionId(IEnumerable<ServicePrincipal> svcPrincipals, string appId, string permissionCode)
        {
            try
            {
                // Duplicate appIds or duplicate permission values make SingleOrDefault throw, and
                // the catch below turns that into null.
                var svc = svcPrincipals.SingleOrDefault(x => string.Compare(x.appId, appId, StringComparison.OrdinalIgnoreCase) == 0);
                return GetDelegatePermissionId(svc, permissionCode);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        public static IEnumerable<OAuth2PermissionGrant> GetServicePrincipalsDelegationGrants(IGraphApiConnection conn, ServicePrincipal svc)
        {
            // Grants are read from the principal's own path, for example
            // servicePrincipals/{ObjectId}/oauth2PermissionGrants.
            var filterExpression = svc.RelativePath + "/" + svc.ObjectId + "/oauth2PermissionGrants";
            return GraphObjectsHelper.GetAll<OAuth2PermissionGrant>(conn, filterExpression);
        }

        public static IEnumerable<AppRoleAssignment> GetServicePrincipalAppRoleAssignments(IGraphApiConnection conn, ServicePrincipal svc)
        {
            var filterExpression = svc.RelativePath + "/" + svc.ObjectId + "/appRoleAssignments";
            return GraphObjectsHelper.GetAll<AppRoleAssignment>(conn, filterExpression);
        }

        /// <summary>
        /// An empty ObjectId means the assignment is new. It is then posted to the principal's
        /// appRoleAssignments collection, and the object returned by Create is passed back.
        /// Otherwise the item path with the assignment's ObjectId is updated, and the same instance
        /// that was passed in is returned.
        /// </summary>
        public static AppRoleAssignment UpdateServicePrincipalsRoleAssignment(IGraphApiConnection conn, ServicePrincipal svc, AppRoleAssignment roleAssignment)
        {
            var filterExpression = svc.RelativePath + "/" + svc.ObjectId + "/appRoleAssignments";
            // in case when object properties isn't specified, the object has to be a new
            if (string.IsNullOrEmpty(roleAssignment.ObjectId))
                return GraphObjectsHelper.Create<AppRoleAssignment>(conn, roleAssignment, filterExpression);

            GraphObjectsHelper.Update<AppRoleAssignment>(conn, roleAssignment, filterExpression + "/" + roleAssignment.ObjectId);
            return roleAssignment;
        }

        public static OAuth2PermissionGrant UpdateServicePrincipalsDelegationGrants(IGraphApiConnection conn, ServicePrincipal svc, OAuth2PermissionGrant authGrant)
        {
            // Writes use the top-level oauth2PermissionGrants collection. An update targets
            // oauth2PermissionGrants/{ObjectId}.
            var filterExpression = "oauth2PermissionGrants";
            // in case when object properties isn't specified, the object has to be a new
            if (string.IsNullOrEmpty(authGrant.ObjectId))
                return GraphObjectsHelper.Create<OAuth2PermissionGrant>(conn, authGrant, filterExpression);

            GraphObjectsHelper.Update<OAuth2PermissionGrant>(conn, authGrant, filterExpression + "/" + authGrant.ObjectId);
            return authGrant;
        }
    }
}
