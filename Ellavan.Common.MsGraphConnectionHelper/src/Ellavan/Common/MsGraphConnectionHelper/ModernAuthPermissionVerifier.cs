/*
 * Checks that an Azure application registration holds a configured set of Microsoft Graph
 * permissions. Verify first resolves each required permission's id, resource display name and
 * resource service id through the service principal lookups. It stops with an exception at the
 * first permission whose id can't be found. It then loads the application by its appId and tests
 * every resolved permission against it. All the misses are gathered into one exception, so a
 * caller sees the full list rather than only the first gap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.MicrosoftGraph.MsGraphDataModel;
using Ellavan.Common.MicrosoftGraph.Permissions;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    public class ModernAuthPermissionVerifier: IApplicationRequirementVerifier
    {
        private List<Permission> _requiredPermissions;

        public ModernAuthPermissionVerifier(List<Permission> requiredPermissions)
        {
            SetRequiredPermissions(requiredPermissions);
        }

        public List<Permission> RequiredPermissions => _requiredPermissions;

        private void SetRequiredPermissions(List<Permission> value)
        {
            _requiredPermissions = value;
        }

        /// <summary>
        /// Resolution runs before the check on every call, so the list is resolved again each time
        /// Verify is used; the constructor stores it unresolved.
        /// </summary>
        public void Verify(IGraphApiConnection connection, string appId)
        {
            SetRequiredPermissions(FillResourcePermissionIds(connection, RequiredPermissions));

            MsGraphApplication application = GetApplication(connection, appId);
            // Each entry reads 'ResourceName: Code'; with two misses A and B on resource X the
            // message ends in 'X: A', 'X: B'.
            List<string> missingPermissions = new List<string>();

            foreach (Permission permission in RequiredPermissions)
            {
                if (!MsGraphApplicationHelper.CheckRequiredPermission(application, permission))
                {
                    missingPermissions.Add($@"{MsGraphServicePrincipalHelper.GetServicePrincipalName(permission.ResourceId)}: {permission.Code}");
                }
            }

            if (missingPermissions.Count > 0)
            {
                throw new AzureApplicationException($"Application '{appId}' doesn't contain required permissions: '{string.Join("', '", missingPermissions)}'");
            }
        }

        private  MsGraphApplication GetApplication(IGraphApiConnection connection, string appGraphId)
        {
            MsGraphObjectsApi<MsGraphApplication> msGraphObjectsApi = new MsGraphObjectsApi<MsGraphApplication>();

            MsGraphApplication msGraphApplication = msGraphObjectsApi.GetByEqualFilter(
                connection,
                $"'appId'",
                appGraphId);

            return msGraphApplication;
        }

        private List<Permission> FillResourcePermissionIds(IGraphApiConnection ga, List<Permission> requiredPermissions)
        {
            Permission item;
            foreach (var requiredPermission in requiredPermissions)
            {
                item = requiredPermission;
                item.Id = MsGraphServicePrincipalHelper.GetResourcePermissionId(ga, item.ResourceId, item.Code, item.Type, out var resourceDisplayName, out var resourceSvcId);
                item.ResourceDisplayName = resourceDisplayName;
                item.ResourceSvcId = resourceSvcId;
                // Throws on the first unresolved permission, so any entries after it are not
                // resolved.
                ValidatePermissionId(item);
            }

            return requiredPermissions;
        }

        private void ValidatePermissionId(Permission permission)
        {
            // A null or empty id means the lookup found no such permission on the resource. The
            // trace keeps the raw resource id, while the exception message uses the readable
            // service principal name.
            if (string.IsNullOrEmpty(permission.Id))
            {
                string msg = $@"{MsGraphServicePrincipalHelper.GetServicePrincipalName(permission.ResourceId)} permission '{permission.Code}' not found";
                string traceError = $"Service principal:'{permission.ResourceId}', Permission:'{permission.Code}'";
                Trace.TraceError(traceError);
                throw new AzureApplicationException(msg);
            }
        }
    }
}
