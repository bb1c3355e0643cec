/*
 * Generic predicate contract returning a bool for one object.
 */
namespace Ellavan.ADA.Common
{
    public interface IFilter<T>
    {
        bool Filter(T obj);
    }
}
