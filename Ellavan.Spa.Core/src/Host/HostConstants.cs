// Written from their callers (172 TaskService, ServiceHostProxy): the constants and message texts of
// the on-premises SharePoint auditor's host that its callers read.
namespace Ellavan.Spa.Core
{
    public static class LocalConstants
    {
        /// <summary>The text an e-mail report gives where a part of it is not available.</summary>
        public const string FunctionalityIsNotAvailable = "This functionality is not available.";
    }

    public static class RepositoryConstants
    {
        /// <summary>The folder of one monitoring plan (container) in the repository; {0} is the container id.</summary>
        public const string MANAGED_OBJECT_CONTAINER_PATTERN = "Container_{0}";
    }

    public static class SpaWarningResource
    {
        /// <summary>{0}: the host item key.</summary>
        public static string HostManagement_serviceNotFound => "The service of host item {0} is not found.";
    }
}
