/*
 * Stores a new actual period in the persisted CollectStatus by reading it, setting ActualPeriod
 * and writing it back, so the other stored fields are kept.
 */
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Sit.StatusStorage.Entity;
using System;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Holder
{
  internal class CollectStatusActualPeriodHolder : IHolder<TimeSpan>
  {
    private readonly IStorageAccessor<CollectStatus> accessor;

    public CollectStatusActualPeriodHolder(IStorageAccessor<CollectStatus> accessor)
    {
      this.accessor = Throw.IfNullElseReturn(accessor, nameof(accessor));
    }

    public void Set(TimeSpan item)
    {
      // A new CollectStatus has LastCollectionFinished at tick 0, so IsActual stays true until a
      // finish time is set.
      var currentStatus = accessor.Get() ?? new CollectStatus();
      currentStatus.ActualPeriod = item;
      accessor.Set(currentStatus);
    }
  }
}
