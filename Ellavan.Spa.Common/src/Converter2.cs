// Written from its callers (126's configuration converters and ContainerCollectManager): a converter
// that builds its result from two inputs, beside the one-input IConverter (055's, reached through
// Ellavan.Common.Sit.Converter).
namespace Ellavan.Spa.Common.Converter
{
    public interface IConverter<in TIn1, in TIn2, out TOut>
    {
        TOut Convert(TIn1 input1, TIn2 input2);
    }
}
