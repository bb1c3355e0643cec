using Ellavan.Common.AzureApi;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Defines the operations to retrieve membership changes.
    /// </summary>
    public interface IMembershipCollector<T>
    {
        /// <summary>
        /// Retrieves the membership changes (members with 'timeChanged' attribute).
        /// </summary>
        void Collect(IGraphApiConnection connection, IEnumerable<T> groups);
    }
}
