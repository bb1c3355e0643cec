using System;

namespace Ellavan.Common.Sit.Provider.Proxy
{
    // Lost from the decompiled tree; written from its caller (060 BaseSitManagerServiceFactory).
    public static class NoThrowProviderProxyExtensions
    {
        /// <summary>
        /// Wraps the provider in a NoThrowProviderProxy: a failing Get hands the exception to the
        /// action and returns the default built from the context.
        /// </summary>
        public static IProvider<TContext, T> AddNoThrowProxy<TContext, T>(
            this IProvider<TContext, T> target,
            Func<TContext, T> defaultValueProvider,
            Action<Exception> exceptionHandler)
        {
            return new NoThrowProviderProxy<TContext, T>(target, defaultValueProvider, exceptionHandler);
        }
    }
}
