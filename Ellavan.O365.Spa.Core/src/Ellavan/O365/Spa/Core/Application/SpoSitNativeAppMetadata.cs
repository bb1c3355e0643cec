/*
 * Describes a native application whose name and id default to the tertiary label when the
 * constructor arguments are null or empty. Unlike the other metadata classes, it keeps its
 * permission and manager lists in fields and returns those same instances. A caller that adds to a
 * returned list therefore changes what every later call returns. Only the delegated list is
 * filled, by the constructor; the application-permission and authorization-manager lists stay
 * empty.
 */
using System.Collections.Generic;
using Ellavan.Common.AzureApi.GraphApi;

namespace Ellavan.O365.Spa.Core.Application
{
    public class SpoSitNativeAppMetadata : IApplicationMetadata, IAzureApplicationCreationSource
    {
        private readonly string authAppId = ProductLabelSet.GetForCurrentProduct().GetTertiaryLabel().GetAppId();
        private readonly string name;
        private readonly string Id;
        private readonly string sitAppNameDefault = ProductLabelSet.GetForCurrentProduct().GetTertiaryLabel().GetAppName();
        private readonly List<KeyValuePair<string, string>> appPermissions = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string,string>> delayedPermissions = new List<KeyValuePair<string, string>>();
        private readonly List<IApplicationAuthorizationManager> authManagers = new List<IApplicationAuthorizationManager>();

        public SpoSitNativeAppMetadata(string appName, string appId)
        {
            if (string.IsNullOrEmpty(appName))
                name = sitAppNameDefault;
            else
                name = appName;

            if (string.IsNullOrEmpty(appId))
                Id = authAppId;
            else
                Id = appId;

            // Runs once per instance, so the delegated list holds two pairs right after
            // construction. A second call would append duplicates.
            InitializeRequiredPermissions();
        }

        private void InitializeRequiredPermissions()
        {
            delayedPermissions.Add(new KeyValuePair<string,string>(ResourceStrings.GetString(977383103), ResourceStrings.GetString(977382708)));
            delayedPermissions.Add(new KeyValuePair<string, string>(ResourceStrings.GetString(977382800), ResourceStrings.GetString(977382865)));
        }

        public ApplicationType GetApplicationType()
        {
            return ApplicationType.O365;
        }

        public IEnumerable<IApplicationAuthorizationManager> GetAuthorizationManagers()
        {
            return authManagers;
        }

        public string GetDisplayName()
        {
            return name;
        }

        public List<KeyValuePair<string, string>> GetRequiredApplicationPermissions()
        {
            // Returns the field itself, which is empty unless a caller has added entries to it.
            return appPermissions;
        }

        public List<KeyValuePair<string,string>> GetRequiredDelegatedPermissions()
        {
            return delayedPermissions;
        }

        public string GetSignOnOrl()
        {
            // Both URIs append the resolved Id, which is the tertiary label's id when appId was
            // null or empty.
            return ResourceStrings.GetString(977383140) + Id;
        }

        public string GetUniqueUri()
        {
            return ResourceStrings.GetString(977382997) + Id;
        }
    }
}
