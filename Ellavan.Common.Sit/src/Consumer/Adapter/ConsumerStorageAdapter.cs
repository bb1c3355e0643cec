/*
 * Turns a storage into a consumer. Each Put loads the current stored value, merges the new item
 * into it through the converter, and saves the merged value back.
 */
using System;
using Ellavan.Common.Sit.Consumer;
using Ellavan.Common.Sit.Storage;
namespace Ellavan.Common.Sit.Consumer.Adapter
{
    public class ConsumerStorageAdapter<T, TSource> : IConsumer<T>
    {
        private readonly IStorage<TSource> storageTarget;
        private readonly Func<TSource,T,TSource> converter;
        public ConsumerStorageAdapter(IStorage<TSource> target, Func<TSource, T, TSource> converter)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            this.storageTarget = target;
            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }
            this.converter = converter;
        }
        public void Put(T instance)
        {
            // Example: with 5 stored and a converter (s, i) => s + i, Put(3) saves 8. Load and
            // Save are separate calls, so concurrent Puts need outside locking, such as
            // ConsumerThreadSafeDecorator, to keep one from overwriting another.
            storageTarget.Save(converter(storageTarget.Load(), instance));
        }
    }
}
