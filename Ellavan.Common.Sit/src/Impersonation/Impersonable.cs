using System;
using Ellavan.Common.Sit.CreationPolicy;

namespace Ellavan.Common.Sit.Impersonation
{
    // Lost from the decompiled tree; written from its subclasses (ImpersonableProvider, 062).
    /// <summary>
    /// Base of the impersonating decorators: each context gets a new token from the policy and
    /// closes it again on Dispose.
    /// </summary>
    public abstract class Impersonable
    {
        protected readonly ICreationPolicy<ImpersonationToken> tokenCreationPolicy;

        protected Impersonable(ICreationPolicy<ImpersonationToken> tokenCreationPolicy)
        {
            this.tokenCreationPolicy = Throw.IfNullElseReturn(tokenCreationPolicy, nameof(tokenCreationPolicy));
        }

        protected IDisposable CreateImpersonationContext()
        {
            return new ImpersonationTokenContext(tokenCreationPolicy.Create());
        }
    }
}
