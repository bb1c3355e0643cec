// Written from its callers (AzureADApplicationInstaller, BaseApplicationInstaller,
// NativeApplicationInstaller): application lookups and required-permission edits over the Azure AD
// Graph Application model (the Microsoft Graph one is MsGraphApplicationHelper in 049).
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi.GraphAPI.Models;

namespace Ellavan.Common.AzureApi.GraphApi.Helpers
{
    public static class ApplicationHelper
    {
        public static Application GetByAppId(IGraphApiConnection conn, string appId)
        {
            return GraphObjectsHelper.GetByEqualFilter<Application>(conn, "appId", appId);
        }

        /// <summary>
        /// First application with this display name whose client type (native or not) matches.
        /// </summary>
        public static Application GetFirstOrDefaultApplication(IGraphApiConnection conn, string displayName, bool nativeApp)
        {
            return GraphObjectsHelper.GetAll<Application>(conn)
                .FirstOrDefault(a => string.Equals(a.displayName, displayName, StringComparison.OrdinalIgnoreCase)
                                     && a.IsNativeClient() == nativeApp);
        }

        /// <summary>
        /// True when the application already requests the permission of the resource application,
        /// as an application role (isRole) or as a delegated scope.
        /// </summary>
        public static bool CheckRequiredApplicationPermission(Application app, string resourceAppId, string permId, bool isRole)
        {
            var wanted = new ResourceAccess { id = permId, type = AccessType(isRole) };
            var resource = app.requiredResourceAccess?.SingleOrDefault(ra =>
                string.Compare(ra.resourceAppId, resourceAppId, StringComparison.OrdinalIgnoreCase) == 0);
            return resource?.resourceAccess?.SingleOrDefault(ra => ra.Equals(wanted)) != null;
        }

        /// <summary>
        /// Adds the permission to the in-memory application; nothing is sent to the service.
        /// </summary>
        public static void AddRequiredApplicationPermission(Application app, string resourceAppId, string permId, bool isRole)
        {
            if (app.requiredResourceAccess == null)
                app.requiredResourceAccess = new List<RequiredResourceAccess>();

            var resource = app.requiredResourceAccess.SingleOrDefault(ra =>
                string.Compare(ra.resourceAppId, resourceAppId, StringComparison.OrdinalIgnoreCase) == 0);
            if (resource == null)
            {
                resource = new RequiredResourceAccess { resourceAppId = resourceAppId };
                app.requiredResourceAccess.Add(resource);
            }
            if (resource.resourceAccess == null)
                resource.resourceAccess = new List<ResourceAccess>();

            var access = new ResourceAccess { id = permId, type = AccessType(isRole) };
            if (!resource.resourceAccess.Any(ra => ra.Equals(access)))
                resource.resourceAccess.Add(access);
        }

        private static string AccessType(bool isRole)
        {
            return isRole ? "Role" : "Scope";
        }
    }
}
