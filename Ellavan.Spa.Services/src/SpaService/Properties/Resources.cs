// Written from their callers (SpaInstanceHost, SitInstanceManager, CustomServiceHostBase,
// ConfigurationService, ServiceHostProxy): the resources of this assembly, whose .resx is missing from
// the tree. The texts are plain texts written here from their names (the product's own are not to be had).
namespace Ellavan.Spa.Services.SpaService.Properties
{
    internal static class Resources
    {
        internal static string SSLCertrificateNoAvailableMessage => "No SSL certificate is available for the service endpoint.";
        internal static string SSLCertrificateNameMismatchMessage => "The name of the SSL certificate does not match the host name.";
        /// <summary>{0} the folder, {1} a new line, {2} the error.</summary>
        internal static string FailedToCleanTemporaryFolderFormat => "Failed to clean the temporary folder {0}.{1}{2}";
        internal static string CannotFindHostParametersInContext => "Cannot find the host parameters in the operation context.";
        internal static string CannotDeleteSiteCollectionConfigurationErrorMessage => "Cannot delete the site collection configuration.";
    }
}

namespace Ellavan.Spa.Services.SpaService
{
    internal static class Resource
    {
        internal static string CompareExportedGroupMembersProxy_GenericException_Warning_Flip_ => "The host did not close in time.";
        internal static string ServiceHostProxy_WaitForInitializationTaskExecution_Exception_On_Initialization => "The initialization task failed.";
    }
}
