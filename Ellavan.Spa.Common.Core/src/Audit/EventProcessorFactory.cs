/*
 * Abstract base for factories that produce IEventProcessor<T>, holding an IDataSetWriter<T> behind
 * a LazyWrapper that subclasses read through GetWriter when building processors in Create.
 */
using System;

using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Wrappers;

namespace Ellavan.Spa.Common.Core.Audit
{
    public abstract class EventProcessorFactory<T> : ICreationPolicy<IEventProcessor<T>>
    {
        public abstract IEventProcessor<T> Create();

        protected EventProcessorFactory(Func<IDataSetWriter<T>> writerFactory)
        {
            // A writer built by a delegate is guarded with a MonitorResourceLock, while a
            // ready-made writer passed to the next constructor uses NoLockPolicy.
            writer = new LazyWrapper<IDataSetWriter<T>>(writerFactory, new MonitorResourceLock());
        }

        protected EventProcessorFactory(IDataSetWriter<T> sourceWriter)
        {
            writer = new LazyWrapper<IDataSetWriter<T>>(() => sourceWriter, new NoLockPolicy());
        }

        protected EventProcessorFactory(EventProcessorFactory<T> other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Shares the other factory's wrapper object instead of making a new one, so both
            // factories get their writer from the same wrapper.
            this.writer = other.writer;
        }

        protected IDataSetWriter<T> GetWriter()
        {
            return this.writer.Get();
        }

        private readonly LazyWrapper<IDataSetWriter<T>> writer;
    }
}
