using Ellavan.Spa.Common;

namespace Ellavan.Spa.Sit.Database
{
    /// <summary>
    /// The database runners ask for an impersonation token by account, domain and server (143's
    /// IContextProvider of three strings); the product's impersonation cache answered that itself,
    /// finding the account's password on its own. The cache here is 055's, which logs on with a
    /// user name and password: it is asked for domain\account, and as that lookup of the password
    /// is not in the tree, none is given, so the logon fails and the runner's error path runs.
    /// </summary>
    internal class ImpersonationCacheTokenProvider : IContextProvider<string, string, string, ImpersonationToken>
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
