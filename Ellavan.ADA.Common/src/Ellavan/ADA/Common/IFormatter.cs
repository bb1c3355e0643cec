/*
 * Generic contract that formats one item as a string.
 */
namespace Ellavan.ADA.Common
{
    public interface IFormatter<T>
    {
        string Format(T item);
    }
}
