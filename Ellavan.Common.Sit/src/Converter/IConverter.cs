/*
 * Maps one TIn instance to a TOut through Convert.
 */
namespace Ellavan.Common.Sit.Converter
{
    public interface IConverter<in TIn, out TOut>
    {
        TOut Convert(TIn instance);
    }
}
