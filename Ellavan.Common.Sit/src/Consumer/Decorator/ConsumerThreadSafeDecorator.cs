/*
 * Serialises Put calls on a wrapped consumer by holding a lock from the given lock policy around
 * each call. Both the consumer and the policy are required at construction.
 */
using System;
using Ellavan.Common.Sit.Consumer;
using Ellavan.Common.Sit.LockPolicy;
namespace Ellavan.Common.Sit.Consumer.Decorator
{
    public class ConsumerThreadSafeDecorator<T> : IConsumer<T>
    {
        private readonly IConsumer<T> target;
        private readonly ILockPolicy lockPolicy;
        public ConsumerThreadSafeDecorator(IConsumer<T> target, ILockPolicy lockPolicy)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            this.target = target;
            if (lockPolicy == null)
            {
                throw new ArgumentNullException("lockPolicy");
            }
            this.lockPolicy = lockPolicy;
        }
        public void Put(T instance)
        {
            // The using block disposes the AutoLock even when target.Put throws, so the exception
            // still passes through to the caller.
            using (var locker = new AutoLock(lockPolicy))
            {
                target.Put(instance);
            }
        }
    }
}
