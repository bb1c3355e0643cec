/*
 * Supplies a T, either without input or for a given context.
 */
namespace Ellavan.Common.Sit.Provider
{
    public interface IProvider<out T>
    {
        T Get();
    }

    public interface IProvider<in TContext, out T>
    {
        T Get(TContext context);
    }
}
