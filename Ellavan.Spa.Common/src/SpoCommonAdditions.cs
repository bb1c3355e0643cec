// Written from their callers in 126 (the SharePoint Online collector): a context provider over a
// function, a consumer that hands each item to several consumers, and the exception that carries
// the errors of several items.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Consumer;

namespace Ellavan.Spa.Common
{
    /// <summary>Calls the function on every Get; results are not cached.</summary>
    public class ContextProviderFunction<TContext, T> : IContextProvider<TContext, T>
    {
        private readonly Func<TContext, T> function;

        public ContextProviderFunction(Func<TContext, T> function)
        {
            this.function = Ellavan.Common.Sit.Throw.IfNullElseReturn(function, nameof(function));
        }

        public T Get(TContext context) => function(context);
    }

    /// <summary>
    /// The errors of several items, each kept as it was thrown (126's DatabaseFacade throws it, its
    /// UploadToAic task reads InnerExceptions one by one). It is the framework's AggregateException,
    /// so the code of this namespace that throws one unqualified stays caught as before.
    /// </summary>
    [Serializable]
    public class AggregateException : System.AggregateException
    {
        public AggregateException(IEnumerable<Exception> innerExceptions)
            : base(innerExceptions)
        {
        }
    }
}

namespace Ellavan.Spa.Common.Consumer
{
    /// <summary>Puts each item to every component in order.</summary>
    public class ConsumerCompositor<T> : IConsumer<T>
    {
        private readonly IConsumer<T>[] components;

        public ConsumerCompositor(params IConsumer<T>[] components)
        {
            this.components = Ellavan.Common.Sit.Throw.IfNullElseReturn(components, nameof(components));
        }

        public void Put(T instance)
        {
            foreach (var component in components)
                component.Put(instance);
        }
    }
}
