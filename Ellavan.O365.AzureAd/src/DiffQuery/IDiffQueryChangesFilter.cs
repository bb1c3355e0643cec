using Ellavan.O365.AzureAdAuditDataModel;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    /// <summary>
    /// Performs post-filtering of changes received from Azure AD by the DiffQuery.
    /// </summary>
    internal interface IDiffQueryChangesFilter
    {
        /// <summary>
        /// Changes the given list in place. The caller sees the filtered result through the same
        /// list.
        /// </summary>
        void Filter(IList<AzureAdChange> changes);
    }
}
