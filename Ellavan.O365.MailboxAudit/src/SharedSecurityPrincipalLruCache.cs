/*
 * Provides one process-wide LruCache of security principals keyed by string. It is created once in
 * the static constructor with argument 1024, and every caller that reads Instance shares it.
 */
namespace Ellavan.O365.MailboxAudit
{
    using Ellavan.ADA.ExchangeServer;
    using Ellavan.Common.Services.Data;

    internal static class SharedSecurityPrincipalLruCache
    {
        private static readonly LruCache<string, PSSecurityPrincipal> InternalInstance;

        static SharedSecurityPrincipalLruCache()
        {
            InternalInstance = new LruCache<string, PSSecurityPrincipal>(1024);
        }

        public static LruCache<string, PSSecurityPrincipal> Instance => InternalInstance;
    }
}
