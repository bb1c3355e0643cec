using Ellavan.Spa.Common.Impersonation;

namespace Ellavan.Spa.Common.Sit.Database.ImpersonationRunner
{
    /// <summary>
    /// Written from its callers (147's database facade factory; 126's container proxy and AIC database
    /// cleaner hand the impersonation cache itself to ImpersonationTokenProviderCancellationDecorator):
    /// the database runners ask for a token by account, domain and
    /// server; 055's cache logs on with a user name and password, so it is asked for
    /// domain\account, and as the lookup of that account's password is not in the tree, none is
    /// given, so the logon fails and the runner's error path runs.
    /// </summary>
    public class ImpersonationCacheTokenProvider : IContextProvider<string, string, string, ImpersonationToken>
    {
        private readonly ImpersonationCache impersonationCache;

        public ImpersonationCacheTokenProvider(ImpersonationCache impersonationCache)
        {
            this.impersonationCache = Throw.IfNullElseReturn(impersonationCache, nameof(impersonationCache));
        }

        public ImpersonationToken Get(string accountName, string domain, string serverName)
        {
            string userName = string.IsNullOrEmpty(domain) ? accountName : domain + "\\" + accountName;
            return impersonationCache.Get(new ImpersonationParameters(userName, null));
        }
    }
}
