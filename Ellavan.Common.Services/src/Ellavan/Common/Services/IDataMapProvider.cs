/*
 * Supplies a data map for key lookups; the map it returns is disposable.
 */
namespace Ellavan.Common.Services
{
    public interface IDataMapProvider<TKey, TValue>
    {
        IDataMap<TKey, TValue> GetDataMap();
    }
}
