// Written from their callers in 126 (the SharePoint Online snapshot adapters and risk algorithm):
// consumers that expand, filter or act on what they are handed, an id generator that reports every
// id it gives, and a dictionary of groups.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Consumer;
using Ellavan.Common.Sit.Converter;

namespace Ellavan.Spa.Common.Consumer
{
    /// <summary>Puts every item the converter makes of an input to the target, in order.</summary>
    public class ConsumerManyAdapter<TIn, TOut> : IConsumer<TIn>
    {
        private readonly IConsumer<TOut> target;
        private readonly IConverter<TIn, IEnumerable<TOut>> converter;

        public ConsumerManyAdapter(IConsumer<TOut> target, IConverter<TIn, IEnumerable<TOut>> converter)
        {
            this.target = Ellavan.Common.Sit.Throw.IfNullElseReturn(target, nameof(target));
            this.converter = Ellavan.Common.Sit.Throw.IfNullElseReturn(converter, nameof(converter));
        }

        public void Put(TIn instance)
        {
            foreach (var item in converter.Convert(instance) ?? Enumerable.Empty<TOut>())
                target.Put(item);
        }
    }

    /// <summary>The item a duplicate filter has seen before.</summary>
    public class DuplicatedItemEventArgs<T> : EventArgs
    {
        public DuplicatedItemEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    /// <summary>Passes each item on the first time only; a repeat is dropped and reported.</summary>
    public class ConsumerDuplicateFilterDecorator<T> : IConsumer<T>
    {
        private readonly IConsumer<T> target;
        private readonly HashSet<T> seen;
        private readonly object sync = new object();

        public ConsumerDuplicateFilterDecorator(IConsumer<T> target, IEqualityComparer<T> comparer)
        {
            this.target = Ellavan.Common.Sit.Throw.IfNullElseReturn(target, nameof(target));
            seen = new HashSet<T>(comparer ?? EqualityComparer<T>.Default);
        }

        public event EventHandler<DuplicatedItemEventArgs<T>> DublicatedItemHasBeenDetected;

        public void Put(T instance)
        {
            bool isNew;
            lock (sync)
                isNew = seen.Add(instance);
            if (isNew)
                target.Put(instance);
            else
                DublicatedItemHasBeenDetected?.Invoke(this, new DuplicatedItemEventArgs<T>(instance));
        }
    }

    /// <summary>Runs the action on each item.</summary>
    public class ConsumerAction<T> : IConsumer<T>
    {
        private readonly Action<T> action;

        public ConsumerAction(Action<T> action)
        {
            this.action = Ellavan.Common.Sit.Throw.IfNullElseReturn(action, nameof(action));
        }

        public void Put(T instance) => action(instance);
    }
}

namespace Ellavan.Spa.Common.IdGenerator
{
    /// <summary>Asks the inner generator, then hands the key and id to AfterGenerateId, whose result is returned.</summary>
    public class ContextIdGeneratorDecorator<TContext> : IContextIdGenerator<TContext>
    {
        private readonly IContextIdGenerator<TContext> inner;

        public ContextIdGeneratorDecorator(IContextIdGenerator<TContext> inner)
        {
            this.inner = Ellavan.Common.Sit.Throw.IfNullElseReturn(inner, nameof(inner));
        }

        public Func<TContext, int, int> AfterGenerateId { get; set; }

        public int GenerateId(TContext context)
        {
            int id = inner.GenerateId(context);
            return AfterGenerateId == null ? id : AfterGenerateId(context, id);
        }
    }
}

namespace Ellavan.Spa.Common
{
    public static partial class CollectionExtensions
    {
        /// <summary>Each group's key with its items.</summary>
        public static Dictionary<TKey, IEnumerable<TElement>> ToDictionary<TKey, TElement>(this IEnumerable<IGrouping<TKey, TElement>> groups)
        {
            return groups.ToDictionary(g => g.Key, g => (IEnumerable<TElement>)g);
        }
    }
}
