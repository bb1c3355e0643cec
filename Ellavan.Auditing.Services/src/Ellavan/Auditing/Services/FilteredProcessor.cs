/*
 * Wraps a processor so that items for which the filter returns true are skipped and reported as
 * false. All other items are passed to the inner processor, and its result is returned.
 */
namespace Ellavan.Auditing.Services
{
    public class FilteredProcessor<T> : IProcessor<T>
    {
        private readonly IFilter<T> filter;
        private readonly IProcessor<T> processor;

        public FilteredProcessor(IFilter<T> filter, IProcessor<T> processor)
        {
            this.filter = filter;
            this.processor = processor;
        }

        public bool Process(T item)
        {
            if (this.filter.Filter(item))
                return false;
            return this.processor.Process(item);
        }
    }
}
