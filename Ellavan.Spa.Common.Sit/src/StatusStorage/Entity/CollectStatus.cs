/*
 * Serializable timing and level record for a collection run. IsActual reports whether the last
 * finished collection still falls within the configured period.
 */
using System;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Entity
{
  [Serializable]
  internal class CollectStatus
  {
    private TimeSpan actualPeriod;
    private DateTime lastCollectionFinished;
    private StatusLevel lastCollectStatus;
    private StatusLevel currentCollectStatus;
    /// <summary>
    /// Tick 0 with Kind Utc. DateTime equality compares ticks only, so this still equals
    /// default(DateTime).
    /// </summary>
    private DateTime DefaultDateTime = new DateTime(0, DateTimeKind.Utc);

    public CollectStatus()
    {
      lastCollectionFinished = DefaultDateTime;
    }

    public TimeSpan ActualPeriod
    {
      get { return actualPeriod; }
      set { actualPeriod = value; }
    }

    public DateTime LastCollectionFinished
    {
      get { return lastCollectionFinished; }
      set
      {
        // A default value is stored as the Utc-kind tick 0, so the Kind stays Utc.
        if (value == default(DateTime))
        {
          lastCollectionFinished = DefaultDateTime;
          return;
        }

        lastCollectionFinished = value;
      }
    }

    public StatusLevel LastCollectStatus
    {
      get { return lastCollectStatus; }
      set { lastCollectStatus = value; }
    }

    public StatusLevel CurrentCollectStatus
    {
      get { return currentCollectStatus; }
      set { currentCollectStatus = value; }
    }

    public bool IsActual()
    {
      // A zero period or a collection that has never finished counts as actual. For example, with
      // a period of 10 minutes and a finish 4 minutes ago, 4 < 10 gives true; at 12 minutes ago it
      // gives false.
      if (this.actualPeriod == default(TimeSpan) || this.lastCollectionFinished == default(DateTime))
        return true;

      return DateTime.UtcNow - this.lastCollectionFinished < this.actualPeriod;
    }
  }
}
