using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Common.Sit.Impersonation
{
  // Written from its callers (126's container proxy and AIC database cleaner build the cache with
  // their logger): the cache with the caller's logger. This cache writes no log of its own, so the
  // logger is only kept.
  public partial class ImpersonationCache
  {
    private readonly global::Common.Logging.ILog _logger;

    public ImpersonationCache(ILockPolicy lockPolicy, global::Common.Logging.ILog logger) : this(lockPolicy)
    {
      _logger = logger;
    }
  }
}
