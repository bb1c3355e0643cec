/*
 * Loads and saves a T, singly or per context; the keyed form also removes entries and returns all
 * of them as a read-only dictionary.
 */
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Storage
{
    public interface IStorage<T>
    {
        T Load();

        void Save(T instance);
    }

    public interface IStorage<TContext, T>
    {
        T Load(TContext context);

        void Save(TContext context, T instance);

        void Remove(TContext context);

        IReadOnlyDictionary<TContext, T> GetCurrentState();
    }
}
