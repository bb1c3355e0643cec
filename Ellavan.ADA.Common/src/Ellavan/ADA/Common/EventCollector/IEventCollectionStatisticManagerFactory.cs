/*
 * Creates an EventCollectionStatisticManager, so callers need not construct one directly.
 */
namespace Ellavan.ADA.Common.EventCollector
{
    public interface IEventCollectionStatisticManagerFactory
    {
        EventCollectionStatisticManager CreateStatisticManager();
    }
}
