/*
 * Wraps a token provider so that an ObjectDisposedException from the wrapped provider reaches
 * callers as OperationCanceledException, with the original attached as the inner exception; any
 * other exception passes through unchanged. The second constructor builds the wrapped provider
 * from an ImpersonationCache.
 */
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Impersonation;
using System;

namespace Ellavan.Spa.Common.Sit.Database.ImpersonationRunner
{
    public class ImpersonationTokenProviderCancellationDecorator : IContextProvider<string, string, string, ImpersonationToken>
    {
        private readonly IContextProvider<string, string, string, ImpersonationToken> target;

        public ImpersonationTokenProviderCancellationDecorator(IContextProvider<string, string, string, ImpersonationToken> target)
        {
            this.target = target;
        }

        /// <summary>The SharePoint Online container's form (126): the impersonation cache itself.</summary>
        public ImpersonationTokenProviderCancellationDecorator(ImpersonationCache impersonationCache)
            : this(new ImpersonationCacheTokenProvider(impersonationCache))
        {
        }

        public ImpersonationToken Get(string context1, string context2, string context3)
        {
            try
            {
                return target.Get(context1, context2, context3);
            }
            catch (ObjectDisposedException ex)
            {
                // Callers that already handle cancellation can thus treat a disposed provider as a
                // cancelled operation instead of an unexpected failure.
                throw new OperationCanceledException( "Use of crossframework 'DbAnalyzer.AgentCrossFrameworkThreadSafeWrapper': service was disposed", ex);
            }
        }
    }
}
