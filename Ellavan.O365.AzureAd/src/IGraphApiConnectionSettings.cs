using Ellavan.Common.AzureApi.Common;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Provides setting for the <see cref="IGraphApiConnection"/> class of the Exchange 365 Auditing & Alerting
    /// </summary>
    public interface IGraphApiConnectionSettings
    {
        /// <summary>
        /// Gets or sets graph Api Version of the query endpoint
        /// </summary>
        GraphApiVersion ContactsGraphApiVersion { get; set; }

        /// <summary>
        /// Gets or sets graph Api Version of the query endpoint
        /// </summary>
        GraphApiVersion GraphApiVersion { get; set; }

        /// <summary>
        /// Gets or sets graph Api Version for SigIns endpoint
        /// </summary>
        GraphApiVersion SignInsGraphApiVersion { get; set; }
    }
}
