/*
 * Combines several change filters into one and applies them in turn.
 */
using System.Collections.Generic;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    internal class DiffQueryCompositeChangesFilter : IDiffQueryChangesFilter
    {
        private readonly List<IDiffQueryChangesFilter> filters = new List<IDiffQueryChangesFilter>();

        public DiffQueryCompositeChangesFilter(IEnumerable<IDiffQueryChangesFilter> filters)
        {
            this.filters.AddRange(filters);
        }

        public void Filter(IList<AzureAdChange> preFilteredChanges)
        {
            // Each filter gets the same list instance, in the order the filters were given to the
            // constructor.
            this.filters.ForEach(filter => { filter.Filter(preFilteredChanges); });
        }
    }
}
