/*
 * Creates the collection, principal and AIC collection loggers by name once, at type
 * initialization, and every property call returns those same instances.
 */
using Common.Logging;

namespace Ellavan.O365.Spa.Sit.Collect.Common
{
  class LogHelper
  {
    private static readonly ILog collectLog = LogManager.GetLogger("O365Collect");
    private static readonly ILog principalLog = LogManager.GetLogger("O365Principal");
    private static readonly ILog aicCollectLog = LogManager.GetLogger("O365AicCollect");

    public static ILog CollectLog
    {
      get { return collectLog; }
    }

    public static ILog PrincipalLog
    {
      get { return principalLog; }
    }

    public static ILog AicCollectLog
    {
      get { return aicCollectLog; }
    }
  }
}
