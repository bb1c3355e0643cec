/*
 * Wraps another map creator and indexes only the items the filter lets through, while Commit is
 * passed on unchanged.
 */
namespace Ellavan.Auditing.Services.MapServices
{	
    public class FilteredMapCreator<TValue> : IMapCreator<TValue>
    {
        private readonly IMapCreator<TValue> mapCreator;
        private readonly IFilter<TValue> filter;

        public FilteredMapCreator(IMapCreator<TValue> mapCreator, IFilter<TValue> filter)
        {
            this.mapCreator = mapCreator;
            this.filter = filter;
        }

        public void Append(TValue item, long streamPosition)
        {
            // A true result from the filter means exclude, so that item's position is never
            // recorded.
            if (filter.Filter(item))
                return;

            mapCreator.Append(item, streamPosition);
        }

        public void Commit()
        {
            mapCreator.Commit();
        }
    }
}
