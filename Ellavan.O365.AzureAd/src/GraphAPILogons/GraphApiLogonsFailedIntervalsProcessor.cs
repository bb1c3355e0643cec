/*
 * Keeps a persisted store of failed query intervals in the given folder and uses the validator to
 * decide which ones are worth keeping. A new failure is stored with TryCount 0, and each later
 * failure of the same interval raises the stored count. The interval stays in the store while
 * ValidateTryCountAndReport accepts it and is removed once it does not. ReadFailedIntervals
 * returns the stored intervals whose dates still validate and deletes the rest, and a later
 * success removes the interval.
 */
using Ellavan.O365.AzureAd.GraphApiLogons.Collector;
using Ellavan.O365.AzureAd.GraphApiLogons.Repository;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
  public class GraphApiLogonsFailedIntervalsProcessor
  {
    private GraphApiLogonsVerifierSettings Settings;
    private FailedLogonIntervalsRepositoryManager FailedIntervalsManager;
    private GraphApiLogonIntervalValidator Validator;

    public GraphApiLogonsFailedIntervalsProcessor(GraphApiLogonsVerifierSettings settings, string path, GraphApiLogonIntervalValidator validator)
    {
      this.Settings = settings;
      this.FailedIntervalsManager = new FailedLogonIntervalsRepositoryManager(path);
      this.Validator = validator;
    }

    public void AddFailedInterval(GraphApiCollectInterval interval)
    {
      Trace.TraceInformation("[AzureAD ERROR] Query has been failed " + interval?.ToString());
      // The stored copy, when there is one, carries the try count from earlier failures.
      GraphApiCollectInterval apiCollectInterval = this.FailedIntervalsManager.TryReadIntervalFromFile(interval);
      if (apiCollectInterval == null)
      {
        apiCollectInterval = interval;
        // This changes the caller's own object, since it is the same reference.
        apiCollectInterval.TryCount = 0;
      }
      else
      {
        GraphApiCollectInterval apiCollectInterval1 = apiCollectInterval;
        // A first failure is written with TryCount 0; if that copy is found on the next failure it
        // becomes 1, and so on.
        int nextTryCount = apiCollectInterval1.TryCount + 1;
        apiCollectInterval1.TryCount = nextTryCount;
      }
      // The count is validated before writing, so an interval that has used up its tries is
      // removed instead of saved.
      if (this.Validator.ValidateTryCountAndReport(apiCollectInterval))
        this.FailedIntervalsManager.WriteInterval(apiCollectInterval);
      else
        this.FailedIntervalsManager.RemoveInterval(apiCollectInterval);
    }

    public void SucceedInterval(GraphApiCollectInterval interval)
    {
      Trace.TraceInformation("[GraphApi INFO] Query succeeded " + interval?.ToString());
      this.FailedIntervalsManager.RemoveInterval(interval);
    }

    /// <summary>
    /// Has the side effect of deleting intervals whose dates fail validation, so calling it again
    /// returns only the survivors.
    /// </summary>
    public List<GraphApiCollectInterval> ReadFailedIntervals()
    {
      List<GraphApiCollectInterval> graphApiCollectIntervalList = new List<GraphApiCollectInterval>();
      foreach (GraphApiCollectInterval fileInterval in this.FailedIntervalsManager.ReadFailedIntervals())
      {
        Trace.TraceInformation("[AzureAD] Read failed interval " + fileInterval?.ToString());
        if (this.Validator.ValidateDates(fileInterval))
        {
          Trace.TraceInformation("[AzureAD] Failed interval has been validated " + fileInterval?.ToString());
          graphApiCollectIntervalList.Add(fileInterval);
        }
        else
          this.FailedIntervalsManager.RemoveInterval(fileInterval);
      }
      return graphApiCollectIntervalList;
    }
  }
}
