using System;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using System.Net;

namespace Ellavan.O365.Teams.Common.Utils
{
  public static class CommonUtil
  {
    /// <summary>
    /// Appends the machine's domain name to the host name unless it already ends with it; with no
    /// domain the host name is returned unchanged because the lone dot is trimmed.
    /// </summary>
    public static string GetComputerFQDN()
    {
      var ipv4IPGlobalProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
      var fqdnPart = $".{ipv4IPGlobalProperties.DomainName}";

      var hostName = Dns.GetHostName();
      var fullHostName = hostName.EndsWith(fqdnPart) ? hostName : hostName + fqdnPart.TrimEnd('.');

      return fullHostName;
    }

    /// <summary>
    /// Fatal and Error outrank Warn, so one error makes the run an error whatever the warning
    /// count.
    /// </summary>
    public static CompletionCode GetCollectResult(IHealthLog healthLog)
    {
      var result = CompletionCode.Success;
      var logEventsSummary = healthLog.GetLoggedEventsSummary();

      // Completion status: "Error" --- if there is at least one event with "Error" or with "Fatal" level
      if (logEventsSummary[EventLevel.Error] > 0 || logEventsSummary[EventLevel.Fatal] > 0)
        result = CompletionCode.Error;
      // Completion status: "Warning" --- if there are no events with "Error" or with "Fatal" level and there is at least one event with "Warning" level
      else if (logEventsSummary[EventLevel.Warn] > 0)
        result = CompletionCode.Warning;
      // Completion status: "Success" --- if there are no events with "Error" or "Fatal" or "Warning" levels

      return result;
    }

    /// <summary>
    /// Each call makes its own lock object, so only actions run through the same returned delegate
    /// exclude each other.
    /// </summary>
    public static Action<Action> GetLockedAction()
    {
      var locker = new object();

      return action =>
      {
        lock (locker)
        {
          action();
        }
      };
    }
  }
}
