using System.Collections.Generic;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors
{
    /// <summary>
    /// Converts a <see cref="DiffQueryCommonChange"/> into one or mode changes. <br/>
    /// </summary>
    internal interface ICommonChangesProcessor
    {
        /// <summary>
        /// One common change can produce several changes, or none.
        /// </summary>
        IEnumerable<AzureAdChange> Process(DiffQueryCommonChange change);
    }
}
