/*
 * Makes a consumer disposable by pairing it with a separate cleanup delegate. Put forwards
 * straight to the wrapped consumer, while Dispose runs only the delegate and never disposes the
 * consumer itself. Both arguments are required.
 */
using System;
using Ellavan.Common.Sit.Consumer;
namespace Ellavan.Common.Sit.Consumer.Adapter
{
    public class ConsumerDisposableAdapter<T> : IDisposableConsumer<T>
    {
        private readonly IConsumer<T> source;
        private readonly Action disposeAction;
        public ConsumerDisposableAdapter(IConsumer<T> target,
                                         Action disposeAction)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            this.source = target;
            if (disposeAction == null)
            {
                throw new ArgumentNullException("disposeAction");
            }
            this.disposeAction = disposeAction;
        }
        public void Put(T instance)
        {
            source.Put(instance);
        }
        public void Dispose()
        {
            // Each call runs the delegate again; nothing here stops a second Dispose from
            // repeating the cleanup.
            disposeAction();
        }
    }
}
