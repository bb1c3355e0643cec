/*
 * Supplies the context string, loaded once from resources, under which collection outcomes are
 * recorded.
 */
namespace Ellavan.Spa.Sit.Host.CollectFailedItems
{
    internal static class TaskContext
    {
        private static readonly string _startFailedItemsCollection = StringResources.Get(-843020466);

        public static string StartFailedItemsCollection => _startFailedItemsCollection;
    }
}
