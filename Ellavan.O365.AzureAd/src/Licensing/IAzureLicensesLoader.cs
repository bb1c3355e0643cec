using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.Licensing
{
    /// <summary>
    /// Provides the handling protocol for operations with resource information
    /// </summary>
    internal interface IAzureLicensesLoader
    {
        /// <summary>
        /// Gets the license collection
        /// </summary>
        /// <returns></returns>
        AzureLicenseCollection Load();
    }
}
