/*
 * Sink that accepts instances of T, one per Put call.
 */
namespace Ellavan.Common.Sit.Consumer
{
    public interface IConsumer<in T>
    {
        void Put(T instance);
    }
}
