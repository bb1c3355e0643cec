/*
 * Holds the tunable numbers for Graph API logon collection as mutable fields with defaults,
 * exposed through plain get/set properties with no validation. Durations are in seconds, and the
 * two "Koef" values are multipliers. ToString lists every value on its own line for tracing.
 */
namespace Ellavan.O365.AzureAd.GraphApiLogons
{
  public class GraphApiLogonsCollectionSettings
  {
    /// <summary>
    /// 2592000 - 43200 = 2548800 seconds, which is 30 days less 12 hours. It is written with
    /// literals, so changing RetentionSeconds does not move this limit.
    /// </summary>
    private int lowerDateLimitSeconds = 2592000 - 43200;
    /// <summary>
    /// 10800 seconds is 3 hours.
    /// </summary>
    private int maxIntervalSeconds = 10800;
    /// <summary>
    /// 900 seconds is 15 minutes.
    /// </summary>
    private int intersectionBackIntervalSeconds = 900;
    /// <summary>
    /// 172800 seconds is 2 days.
    /// </summary>
    private int initialBackIntervalSeconds = 172800;
    private int minIntervalSeconds = 5;
    private int perBatchIntersectionSeconds = 3;
    /// <summary>
    /// A double, unlike the integer settings.
    /// </summary>
    private double decreaseIntervalKoef = 4.0;
    /// <summary>
    /// A count, not seconds.
    /// </summary>
    private int maxHistoryLen = 64;
    /// <summary>
    /// 600 seconds is 10 minutes.
    /// </summary>
    private int growUpLimit = 600;
    private double increaseKoef = 1.2;
    /// <summary>
    /// A count, not seconds.
    /// </summary>
    private int growLastSuccessfullResults = 3;
    /// <summary>
    /// 2592000 seconds is 30 days.
    /// </summary>
    private int retentionSeconds = 2592000;

    public GraphApiLogonsCollectionSettings()
    {
    }

    public int LowerDateLimitSeconds
    {
      get
      {
        return this.lowerDateLimitSeconds;
      }
      set
      {
        this.lowerDateLimitSeconds = value;
      }
    }

    public int MaxIntervalSeconds
    {
      get
      {
        return this.maxIntervalSeconds;
      }
      set
      {
        this.maxIntervalSeconds = value;
      }
    }

    public int IntersectionBackIntervalSeconds
    {
      get
      {
        return this.intersectionBackIntervalSeconds;
      }
      set
      {
        this.intersectionBackIntervalSeconds = value;
      }
    }

    public int InitialBackIntervalSeconds
    {
      get
      {
        return this.initialBackIntervalSeconds;
      }
      set
      {
        this.initialBackIntervalSeconds = value;
      }
    }

    public int MinIntervalSeconds
    {
      get
      {
        return this.minIntervalSeconds;
      }
      set
      {
        this.minIntervalSeconds = value;
      }
    }

    public int PerBatchIntersectionSeconds
    {
      get
      {
        return this.perBatchIntersectionSeconds;
      }
      set
      {
        this.perBatchIntersectionSeconds = value;
      }
    }

    public double DecreaseIntervalKoef
    {
      get
      {
        return this.decreaseIntervalKoef;
      }
      set
      {
        this.decreaseIntervalKoef = value;
      }
    }

    public int MaxHistoryLen
    {
      get
      {
        return this.maxHistoryLen;
      }
      set
      {
        this.maxHistoryLen = value;
      }
    }

    public int GrowUpLimit
    {
      get
      {
        return this.growUpLimit;
      }
      set
      {
        this.growUpLimit = value;
      }
    }

    public double IncreaseKoef
    {
      get
      {
        return this.increaseKoef;
      }
      set
      {
        this.increaseKoef = value;
      }
    }

    public int GrowLastSuccessfullResults
    {
      get
      {
        return this.growLastSuccessfullResults;
      }
      set
      {
        this.growLastSuccessfullResults = value;
      }
    }

    public int RetentionSeconds
    {
      get
      {
        return this.retentionSeconds;
      }
      set
      {
        this.retentionSeconds = value;
      }
    }

    /// <summary>
    /// Each line has the form "name: value" followed by "\n", including after the last one.
    /// string.Format uses the current culture here, so the double values may print with a comma,
    /// for example "1,2".
    /// </summary>
    public override string ToString()
    {
      return string.Concat(string.Format("lowerDateLimitSeconds: {0}{1}", (object) this.LowerDateLimitSeconds, (object) "\n"), string.Format("maxIntervalSeconds: {0}{1}", (object) this.MaxIntervalSeconds, (object) "\n"), string.Format("intersectionBackIntervalSeconds: {0}{1}", (object) this.IntersectionBackIntervalSeconds, (object) "\n"), string.Format("initialBackIntervalSeconds: {0}{1}", (object) this.InitialBackIntervalSeconds, (object) "\n"), string.Format("minIntervalSeconds: {0}{1}", (object) this.MinIntervalSeconds, (object) "\n"), string.Format("perBatchIntersectionSeconds: {0}{1}", (object) this.PerBatchIntersectionSeconds, (object) "\n"), string.Format("decreaseIntervalKoef: {0}{1}", (object) this.DecreaseIntervalKoef, (object) "\n"), string.Format("maxHistoryLen: {0}{1}", (object) this.MaxHistoryLen, (object) "\n"), string.Format("growUpLimit: {0}{1}", (object) this.GrowUpLimit, (object) "\n"), string.Format("increaseKoef: {0}{1}", (object) this.IncreaseKoef, (object) "\n"), string.Format("growLastSuccessfullResults: {0}{1}", (object) this.GrowLastSuccessfullResults, (object) "\n"), string.Format("retentionSeconds: {0}{1}", (object) this.RetentionSeconds, (object) "\n"));
    }
  }
}
