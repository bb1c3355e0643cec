/*
 * Wraps a delegate as a provider, with or without context. Each Get calls the delegate again and
 * returns its result unchanged. A null delegate is rejected in the constructor.
 */
using System;

namespace Ellavan.Common.Sit.Provider
{
    public class ProviderFunction<T> : IProvider<T>
    {
        readonly Func<T> _function;

        public ProviderFunction(Func<T> function)
        {
            _function = Throw.IfNullElseReturn(function, ExceptionStrings.Param_function);
        }

        public T Get()
        {
            return _function();
        }
    }

    public class ProviderFunction<TContext, T> : IProvider<TContext, T>
    {
        readonly Func<TContext, T> _function;

        public ProviderFunction(Func<TContext, T> function)
        {
            _function = Throw.IfNullElseReturn(function, ExceptionStrings.Param_function);
        }

        public T Get(TContext context)
        {
            return _function(context);
        }
    }
}
