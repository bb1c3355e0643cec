/*
 * Decorator that checks the injected cache before asking the wrapped provider. Only successful
 * lookups are cached.
 */
namespace Ellavan.O365.MailboxAudit.Sid
{
    using Ellavan.ADA.ExchangeServer;
    using Ellavan.Common.Services.Data;

    internal class CacheSecurityPrincipalDecorator : SecurityPrincipalDecorator
    {
        private readonly LruCache<string, PSSecurityPrincipal> lruCache;

        public CacheSecurityPrincipalDecorator(ISecurityPrincipalProvider securityPrincipalProvider, LruCache<string, PSSecurityPrincipal> lruCache) : base (securityPrincipalProvider)
        {
            this.lruCache = lruCache;
        }

        public override bool TryGetPrincipal(string identity, out PSSecurityPrincipal principal)
        {
            // A null from the cache counts as a miss and falls through to the wrapped provider.
            var psPrincipal = this.lruCache.Get(identity);

            if (psPrincipal != null)
            {
                principal = psPrincipal;

                return true;
            }

            var isSuccess = base.TryGetPrincipal(identity, out principal);

            if (isSuccess)
            {
                // Failed lookups are not cached, so the same identity is retried against the
                // provider each time.
                this.lruCache.Add(identity, principal);
            }

            return isSuccess;
        }
    }
}
