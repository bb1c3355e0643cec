/*
 * Adapts a delegate to IConsumer: Put invokes it directly, and a null delegate is rejected at
 * construction.
 */
using System;
namespace Ellavan.Common.Sit.Consumer
{
    public class ActionConsumer<T> : IConsumer<T>
    {
        private readonly Action<T> target;
        public ActionConsumer(Action<T> target)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
        }
        public void Put(T instance)
        {
            target(instance);
        }
    }
}
