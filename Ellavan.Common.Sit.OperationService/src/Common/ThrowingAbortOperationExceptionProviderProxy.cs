/*
 * Proxies for providers with and without a context that turn any failure while getting a value
 * into AbortOperationException. The message is built from a resource format and the provider name,
 * and the original exception is kept as the inner exception, so callers need to catch only one
 * type.
 */
using System;
using Ellavan.Common.Sit.OperationService.Exceptions;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.OperationService.Properties;

namespace Ellavan.Common.Sit.OperationService.Common
{
    public class ThrowingAbortOperationExceptionProviderProxy<T> : IProvider<T>
    {
        private readonly IProvider<T> target;
        private readonly string providerName;

        public ThrowingAbortOperationExceptionProviderProxy(IProvider<T> target, string providerName)
        {
            Throw.IfNull(target, "target");

            this.target = target;
            this.providerName = providerName;
        }

        public T Get()
        {
            try
            {
                var result = this.target.Get();
                return result;
            }
            catch (Exception ex)
            {
                // Every exception is wrapped, including an AbortOperationException thrown by the
                // target itself.
                throw new AbortOperationException(string.Format(Resources.FailedToGetValueFromProviderMessageFormat, this.providerName), ex);
            }
        }
    }

    public class ThrowingAbortOperationExceptionProviderProxy<TContext, T> : IProvider<TContext, T>
    {
        private readonly IProvider<TContext, T> target;
        private readonly string providerName;

        public ThrowingAbortOperationExceptionProviderProxy(IProvider<TContext, T> target, string providerName)
        {
            Throw.IfNull(target, "target");

            this.target = target;
            this.providerName = providerName;
        }

        public T Get(TContext context)
        {
            try
            {
                var result = this.target.Get(context);
                return result;
            }
            catch (Exception ex)
            {
                // Same wrapping as the context-free proxy; the context is passed to the target
                // unchanged.
                throw new AbortOperationException(string.Format(Resources.FailedToGetValueFromProviderMessageFormat, this.providerName), ex);
            }
        }
    }
}
