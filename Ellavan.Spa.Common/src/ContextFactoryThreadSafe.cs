// Written from its caller (170 ServiceHost, the health data providers of the items): a context
// factory whose every call runs under the given lock, missing from the tree.
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Spa.Common.ContextFactory
{
    public sealed class DisposableContextFactoryThreadSafeDecorator<T, TContext> : IDisposableContextFactory<T, TContext>
    {
        private readonly IDisposableContextFactory<T, TContext> subject;
        private readonly ILockPolicy lockPolicy;

        public DisposableContextFactoryThreadSafeDecorator(IDisposableContextFactory<T, TContext> subject, ILockPolicy lockPolicy)
        {
            this.subject = subject ?? throw new ArgumentNullException(nameof(subject));
            this.lockPolicy = lockPolicy ?? throw new ArgumentNullException(nameof(lockPolicy));
        }

        public T GetOrCreate(TContext context)
        {
            using (new AutoLock(lockPolicy))
                return subject.GetOrCreate(context);
        }

        public IDictionary<TContext, T> GetExisting()
        {
            using (new AutoLock(lockPolicy))
                return subject.GetExisting();
        }

        public void Delete(TContext context)
        {
            using (new AutoLock(lockPolicy))
                subject.Delete(context);
        }

        public void Dispose()
        {
            using (new AutoLock(lockPolicy))
                subject.Dispose();
        }
    }
}
