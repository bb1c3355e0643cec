using System.Collections.Generic;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Runs its filters over the list one after another, in the order given (006's AdAnalyzerWorkflowManager
    /// joins its change filters with it).
    /// </summary>
    public class CompositeListFilter<T> : IListFilter<T>
    {
        private readonly List<IListFilter<T>> filters;

        public CompositeListFilter(List<IListFilter<T>> filters)
        {
            this.filters = filters;
        }

        public void Filter(IList<T> items)
        {
            foreach (var filter in filters)
            {
                filter.Filter(items);
            }
        }
    }
}
