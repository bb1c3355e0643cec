/*
 * Wraps a token provider so that an ObjectDisposedException from the wrapped provider surfaces as
 * OperationCanceledException, with the original kept as the inner exception. Other exceptions and
 * results pass through unchanged.
 */
using System;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.Common.Sit.Provider;

namespace Ellavan.Common.Sit.Database.ImpersonationRunner
{
    public class ImpersonationTokenProviderCancellationDecorator : IProvider<ImpersonationParameters, ImpersonationToken>
    {
        private readonly IProvider<ImpersonationParameters, ImpersonationToken> target;

        public ImpersonationTokenProviderCancellationDecorator(IProvider<ImpersonationParameters, ImpersonationToken> target)
        {
            this.target = target;
        }

        public ImpersonationToken Get(ImpersonationParameters impersonationParameters)
        {
            try
            {
                return target.Get(impersonationParameters);
            }
            catch (ObjectDisposedException ex)
            {
                throw new OperationCanceledException(Resources.ImpersonationTokenProviderWithCancellation_CancelByDispoalMessage, ex);
            }
        }
    }
}
