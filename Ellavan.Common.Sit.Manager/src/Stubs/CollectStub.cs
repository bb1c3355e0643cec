/*
 * Supplies an ICollector that collects nothing.
 */
namespace Ellavan.Common.Sit.Manager.Stubs
{
    using Ellavan.Common.Sit.Collect.Collector;
    using Ellavan.Common.Sit.Collect;
    using Ellavan.Common.Sit.Cancellation;
    using Ellavan.Common.Sit.Keys;
    
    internal class CollectStub : ICollector
    {
        /// <summary>
        /// Returns at once: the file is not read, nothing is logged, and the token is never
        /// checked, so cancelling has no effect.
        /// </summary>
        public void ExecuteCollect(object currentManagerOptions, ItemKey itemKey, string filePath, ICollectLog collectLog, ICancellationToken token)
        {
        }
    }
}
