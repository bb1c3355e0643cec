using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Provides methods for handling resource audition
    /// </summary>
    public static class PropertyManager
    {
        /// <summary>
        /// The provisioning options property identifier
        /// </summary>
        public const string ResourceProvisioningOptions = "resourceProvisioningOptions";

        /// <summary>
        /// Groups collection property identifier
        /// </summary>
        public const string Group = "group";
    }
}
