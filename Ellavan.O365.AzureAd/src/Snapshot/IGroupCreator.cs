/*
 * Generic contract that builds a BasicGroup from one input object of type T.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    public interface IGroupCreator<T>
    {
        BasicGroup Create(T obj);
    }
}
