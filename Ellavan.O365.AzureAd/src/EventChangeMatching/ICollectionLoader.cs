using System.Collections.Generic;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    /// <summary>
    /// A common interface for a MAAPI or MsGraphApi event loader depending on the configured data source.
    /// </summary>
    internal interface ICollectionLoader<T>
    {
        /// <summary>
        /// The events come from MAAPI or from MsGraph, depending on the configured data source.
        /// </summary>
        IEnumerable<T> LoadMaapiEvents();
    }
}
