using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.Common.AzureApi.GraphApi
{
    /// <summary>
    /// Used in SPA
    /// </summary>
    [System.Obsolete("Used in SPA")]
    public static class GraphApiVersionExtensions
    {
        /// <summary>
        /// Converts MSGraphApiVersion to MSGraph API request during the request building
        /// </summary>
        /// <param name="ver">MSGraphApiVersion item to convert</param>
        /// <returns>API version for MS Graph API Request</returns>
        public static string ToRequestString(this GraphApiVersion ver)
        {
            // Both AzureAdGraphV16 and any unlisted version give the default version string, so a
            // new enum value falls back silently.
            switch (ver)
            {
                case GraphApiVersion.Version16:
                    return StringConstants.DefaultApiVersion;
                case GraphApiVersion.VersionBeta:
                    return "beta";
                default:
                    return StringConstants.DefaultApiVersion;
            }
        }
    }
}
