/*
 * Proxies that keep the target's exceptions from reaching the caller: any exception is passed to
 * the handler and a fallback value is returned instead. The fallback function is called anew on
 * each failure; in the context version it receives the same context.
 */
using System;

namespace Ellavan.Common.Sit.Provider.Proxy
{
    public class NoThrowProviderProxy<T> : IProvider<T>
    {
        readonly IProvider<T> _target;
        readonly Func<T> _defaultValueProvider;
        readonly Action<Exception> _exceptionHandler;

        public NoThrowProviderProxy(IProvider<T> target, Func<T> defaultValueProvider, Action<Exception> exceptionHandler)
        {
            Throw.IfNull(target, ExceptionStrings.Param_target);
            Throw.IfNull(defaultValueProvider, ExceptionStrings.Param_defaultValueProvider);
            Throw.IfNull(exceptionHandler, ExceptionStrings.Param_exceptionHandler);

            _target = target;
            _defaultValueProvider = defaultValueProvider;
            _exceptionHandler = exceptionHandler;
        }

        public T Get()
        {
            try
            {
                // Only exceptions from the target are caught here. An exception thrown by the
                // handler or by the fallback function propagates to the caller.
                return _target.Get();
            }
            catch (Exception e)
            {
                // The handler runs before the fallback, so it sees the failure even if the
                // fallback then throws.
                _exceptionHandler(e);
                return _defaultValueProvider();
            }
        }
    }

    public class NoThrowProviderProxy<TContext, T> : IProvider<TContext, T>
    {
        readonly IProvider<TContext, T> _target;
        readonly Func<TContext, T> _defaultValueProvider;
        readonly Action<Exception> _exceptionHandler;

        public NoThrowProviderProxy(IProvider<TContext, T> target, Func<TContext, T> defaultValueProvider, Action<Exception> exceptionHandler)
        {
            Throw.IfNull(target, ExceptionStrings.Param_target);
            Throw.IfNull(defaultValueProvider, ExceptionStrings.Param_defaultValueProvider);
            Throw.IfNull(exceptionHandler, ExceptionStrings.Param_exceptionHandler);

            _target = target;
            _defaultValueProvider = defaultValueProvider;
            _exceptionHandler = exceptionHandler;
        }

        public T Get(TContext context)
        {
            try
            {
                return _target.Get(context);
            }
            catch (Exception e)
            {
                _exceptionHandler(e);
                // Example: if Get("x") fails, the handler receives the exception and the caller
                // gets _defaultValueProvider("x").
                return _defaultValueProvider(context);
            }
        }
    }
}
