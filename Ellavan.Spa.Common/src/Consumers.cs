// Written from their callers (147's snapshot adapters and writers, 126's): the product's consumer
// adapters, compositors and decorators of Ellavan.Spa.Common.Consumer, missing from the tree. They
// sit on 055's IConsumer/IDisposableConsumer (Ellavan.Common.Sit.Consumer), which the Spa callers
// reach through their using lines.
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Consumer;
using Ellavan.Common.Sit.Converter;

namespace Ellavan.Spa.Common
{
    /// <summary>Event data carrying one value (the item an event is about).</summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}

namespace Ellavan.Common.Sit.Consumer
{
    // Beside IConsumer itself (055), so every caller that reaches IConsumer sees it.
    public static class ConsumerExtensions
    {
        /// <summary>Puts the items one by one, in order.</summary>
        public static void Put<T>(this IConsumer<T> consumer, IEnumerable<T> items)
        {
            foreach (T item in items)
                consumer.Put(item);
        }
    }
}

namespace Ellavan.Spa.Common.Consumer
{
    /// <summary>Converts each item and puts the result to the target.</summary>
    public class ConsumerAdapter<TIn, TOut> : IConsumer<TIn>
    {
        private readonly IConsumer<TOut> target;
        private readonly IConverter<TIn, TOut> converter;

        public ConsumerAdapter(IConsumer<TOut> target, IConverter<TIn, TOut> converter)
        {
            this.target = Ellavan.Common.Sit.Throw.IfNullElseReturn(target, nameof(target));
            this.converter = Ellavan.Common.Sit.Throw.IfNullElseReturn(converter, nameof(converter));
        }

        public void Put(TIn instance)
        {
            target.Put(converter.Convert(instance));
        }
    }

    /// <summary>Converts each item and puts the result to the target; disposing it disposes the target.</summary>
    public class DisposableConsumerAdapter<TIn, TOut> : ConsumerAdapter<TIn, TOut>, IDisposableConsumer<TIn>
    {
        private readonly IDisposableConsumer<TOut> target;

        public DisposableConsumerAdapter(IDisposableConsumer<TOut> target, IConverter<TIn, TOut> converter)
            : base(target, converter)
        {
            this.target = target;
        }

        public void Dispose()
        {
            target.Dispose();
        }
    }

    /// <summary>A consumer that is not disposable, as a disposable one whose Dispose does nothing.</summary>
    public class ConsumerDisposeAdapter<T> : IDisposableConsumer<T>
    {
        private readonly IConsumer<T> target;

        public ConsumerDisposeAdapter(IConsumer<T> target)
        {
            this.target = Ellavan.Common.Sit.Throw.IfNullElseReturn(target, nameof(target));
        }

        public void Put(T instance)
        {
            target.Put(instance);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Puts each item to every component in order; disposing it disposes them all.</summary>
    public class DisposableConsumerCompositor<T> : IDisposableConsumer<T>
    {
        private readonly IDisposableConsumer<T>[] components;

        public DisposableConsumerCompositor(params IDisposableConsumer<T>[] components)
        {
            this.components = Ellavan.Common.Sit.Throw.IfNullElseReturn(components, nameof(components));
        }

        public void Put(T instance)
        {
            foreach (var component in components)
                component.Put(instance);
        }

        public void Dispose()
        {
            var exceptions = new List<Exception>();
            foreach (var component in components)
            {
                try
                {
                    component.Dispose();
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }
            if (exceptions.Count > 0)
                throw new AggregateException(exceptions);
        }
    }

    /// <summary>Serializes Put and Dispose on one lock, so writers on several threads can share the target.</summary>
    public class DisposableConsumerThreadSafeDecorator<T> : IDisposableConsumer<T>
    {
        private readonly IDisposableConsumer<T> target;
        private readonly object sync = new object();

        public DisposableConsumerThreadSafeDecorator(IDisposableConsumer<T> target)
        {
            this.target = Ellavan.Common.Sit.Throw.IfNullElseReturn(target, nameof(target));
        }

        public void Put(T instance)
        {
            lock (sync)
                target.Put(instance);
        }

        public void Dispose()
        {
            lock (sync)
                target.Dispose();
        }
    }

    /// <summary>
    /// Passes on only the first of equal items (by the comparer); a repeat is dropped and reported
    /// through DublicatedItemHasBeenDetected.
    /// </summary>
    public class DisposableConsumerDuplicateFilterDecorator<T> : IDisposableConsumer<T>
    {
        private readonly IDisposableConsumer<T> target;
        private readonly HashSet<T> seen;

        public DisposableConsumerDuplicateFilterDecorator(IDisposableConsumer<T> target, IEqualityComparer<T> comparer)
        {
            this.target = Ellavan.Common.Sit.Throw.IfNullElseReturn(target, nameof(target));
            seen = new HashSet<T>(comparer ?? EqualityComparer<T>.Default);
        }

        public event EventHandler<EventArgs<T>> DublicatedItemHasBeenDetected;

        public void Put(T instance)
        {
            if (seen.Add(instance))
                target.Put(instance);
            else
                DublicatedItemHasBeenDetected?.Invoke(this, new EventArgs<T>(instance));
        }

        public void Dispose()
        {
            target.Dispose();
        }
    }
}

namespace Ellavan.Spa.Common.Consumer
{
    /// <summary>
    /// Lets at most the given number of items through to the target (a snapshot's farm or metrics
    /// record is written once); one more Put is a fault and throws.
    /// </summary>
    public class DisposableConsumerPutLimitDecorator<T> : IDisposableConsumer<T>
    {
        private readonly IDisposableConsumer<T> target;
        private readonly int limit;
        private int count;

        public DisposableConsumerPutLimitDecorator(IDisposableConsumer<T> target, int limit)
        {
            this.target = Ellavan.Common.Sit.Throw.IfNullElseReturn(target, nameof(target));
            this.limit = limit;
        }

        public void Put(T instance)
        {
            if (count >= limit)
                throw new InvalidOperationException(string.Format("At most {0} item(s) of {1} may be written.", limit, typeof(T).Name));
            count++;
            target.Put(instance);
        }

        public void Dispose()
        {
            target.Dispose();
        }
    }
}
