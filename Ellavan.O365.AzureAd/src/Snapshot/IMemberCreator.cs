/*
 * Generic contract that builds a BasicMember from one input object of type T.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    public interface IMemberCreator<T>
    {
        BasicMember Create(T obj);
    }
}
