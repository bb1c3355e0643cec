/*
 * Providers that can also delete what they provide, either the single instance or one per context.
 */
using Ellavan.Common.Sit.Provider;

namespace Ellavan.Common.Sit.CreationRepository
{
    public interface ICreationRepository<T> : IProvider<T>
    {
        void Delete();
    }

    public interface ICreationRepository<TContext, T> : IProvider<TContext, T>
    {
        void Delete(TContext context);
    }
}
