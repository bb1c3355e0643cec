/*
 * Runs an action at most once per interval; the first Invoke always runs because the last run time
 * starts at DateTime.MinValue.
 */
using System;

namespace Ellavan.O365.MailboxAudit.AuditConfiguration
{
  internal class TimedActionRunner
  {
    private DateTime lastInvokeUtc;
    private readonly Action action;
    private readonly TimeSpan invokeInterval;

    public TimedActionRunner(Action action, TimeSpan invokeInterval)
    {
      this.action = action;
      this.invokeInterval = invokeInterval;
      this.lastInvokeUtc = DateTime.MinValue;
    }

    public void Invoke()
    {
      if (IsNextIterationTime(this.lastInvokeUtc, this.invokeInterval))
      {
        this.action();
        // Set after the action returns, so if it throws the time is not updated and the next
        // Invoke retries.
        this.lastInvokeUtc = DateTime.UtcNow;
      }
  }

    private bool IsNextIterationTime(DateTime lastInvokeGrafanaTime, TimeSpan invokeGrafanaInterval)
    {
      return (DateTime.UtcNow - lastInvokeGrafanaTime) >= invokeGrafanaInterval;
    }
  }
}
