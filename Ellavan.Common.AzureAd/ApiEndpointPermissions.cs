// Written from its callers: the permission names that differ from cloud to cloud.
namespace Ellavan.Common.AzureAd
{
    public class ApiEndpointPermissions
    {
        /// <summary>
        /// The permission that Exchange Online state-in-time collection asks for to read mail.
        /// </summary>
        public string ExchangeOnlineStateInTimeMailReadPermission { get; set; }
    }
}
