/*
 * Factories for T, with or without a context argument to Create.
 */
namespace Ellavan.Common.Sit.CreationPolicy
{
    public interface ICreationPolicy<out T>
    {
        T Create();
    }

    public interface ICreationPolicy<in TContext, out T>
    {
        T Create(TContext context);
    }
}
