// Written from the callers: the texts that Resource and AzureApiHelperRes read (Resource.resx,
// embedded as Ellavan.Common.AzureApiHelper.Resource.resources).
using System.Globalization;
using System.Resources;

namespace Ellavan.Common.AzureApiHelper
{
    public static class Resource
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager => resourceMan ?? (resourceMan = new ResourceManager("Ellavan.Common.AzureApiHelper.Resource", typeof(Resource).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string PermissionApplicationName => ResourceManager.GetString("PermissionApplicationName", Culture);
        public static string IntegratedAuthNotSupported => ResourceManager.GetString("IntegratedAuthNotSupported", Culture);
        public static string AzureInsufficientPermissionsError => ResourceManager.GetString("AzureInsufficientPermissionsError", Culture);
        public static string AzureInsufficientPermissionsCommonError => ResourceManager.GetString("AzureInsufficientPermissionsCommonError", Culture);
        public static string AzureMfaApplicationName => ResourceManager.GetString("AzureMfaApplicationName", Culture);
        public static string PREREQ_ERROR => ResourceManager.GetString("PREREQ_ERROR", Culture);
        public static string ERROR_NOT_ADMIN => ResourceManager.GetString("ERROR_NOT_ADMIN", Culture);
        public static string ERROR_CANNOT_CREATE_APPS => ResourceManager.GetString("ERROR_CANNOT_CREATE_APPS", Culture);
    }

    public static class AzureApiHelperRes
    {
        private static ResourceManager ResourceManager => Resource.ResourceManager;

        private static CultureInfo Culture => Resource.Culture;

        public static string ErrorNoManagementApi => ResourceManager.GetString("ErrorNoManagementApi", Culture);
    }
}
