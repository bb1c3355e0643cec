/*
 * Contract for writing one item's collected data into a given temporary directory, with logging
 * and cancellation.
 */
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.Collect.Collector
{
    public interface ICollector
    {
        void ExecuteCollect(object configuration, ItemKey itemKey, string tempDirectoryPath, ICollectLog collectLog, ICancellationToken cancellationToken);
    }
}
