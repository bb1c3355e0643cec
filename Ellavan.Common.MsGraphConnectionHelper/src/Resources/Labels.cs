// Written from the callers: the texts that Labels and MessageCatalog read (Labels.resx, embedded
// as Ellavan.Common.MsGraphConnectionHelper.Labels.resources).
using System.Globalization;
using System.Resources;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    public static class Labels
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager => resourceMan ?? (resourceMan = new ResourceManager("Ellavan.Common.MsGraphConnectionHelper.Labels", typeof(Labels).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string ApplyApplicationPermissionsToAzureAzureApp => ResourceManager.GetString("ApplyApplicationPermissionsToAzureAzureApp", Culture);
        public static string ApplyDelegationPermissionsToAzureAzureApp => ResourceManager.GetString("ApplyDelegationPermissionsToAzureAzureApp", Culture);
        public static string ApplyingApplicationPermissionsCompleted => ResourceManager.GetString("ApplyingApplicationPermissionsCompleted", Culture);
        public static string ApplyingDelegationPermissionsCompleted => ResourceManager.GetString("ApplyingDelegationPermissionsCompleted", Culture);
        public static string CanNotUpdateAzureApp => ResourceManager.GetString("CanNotUpdateAzureApp", Culture);
        public static string CompletedAzureAppServicePrincipalPermissions => ResourceManager.GetString("CompletedAzureAppServicePrincipalPermissions", Culture);
        public static string RemovingDeprecatedApplicationPermissionCompleted => ResourceManager.GetString("RemovingDeprecatedApplicationPermissionCompleted", Culture);
        public static string RemovingDeprecatedApplicationPermissionsFromAzureApp => ResourceManager.GetString("RemovingDeprecatedApplicationPermissionsFromAzureApp", Culture);
        public static string RemovingDeprecatedDelegationPermissionCompleted => ResourceManager.GetString("RemovingDeprecatedDelegationPermissionCompleted", Culture);
        public static string RemovingDeprecatedDelegationPermissionsFromAzureApp => ResourceManager.GetString("RemovingDeprecatedDelegationPermissionsFromAzureApp", Culture);
        public static string UpdateAzureAppServicePrincipalPermissions => ResourceManager.GetString("UpdateAzureAppServicePrincipalPermissions", Culture);
    }

    public static class MessageCatalog
    {
        public static string CouldNotFindAppRegistration() => Labels.ResourceManager.GetString("CouldNotFindAppRegistration", Labels.Culture);

        public static string ResourcePermissionNotFound => Labels.ResourceManager.GetString("ResourcePermissionNotFound", Labels.Culture);

        public static string TimeoutNetworkError() => Labels.ResourceManager.GetString("TimeoutNetworkError", Labels.Culture);
    }
}
