/*
 * Wraps a CommonStatus storage accessor and, on each Set, recomputes every container's MailStatus
 * before handing the object to the inner accessor. Get and Delete pass straight through. The new
 * MailStatus comes from StatusStorageHelper.AggregateStatuses over the common level, the container
 * level, an aggregate of that container's item levels, and the container's current MailStatus.
 */
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Sit.StatusStorage.Entity;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator
{
  internal class StatusAccessorLevelCalculateDecorator : IStorageAccessor<CommonStatus>
  {
    private readonly IStorageAccessor<CommonStatus> accessor;

    public StatusAccessorLevelCalculateDecorator(IStorageAccessor<CommonStatus> accessor)
    {
      this.accessor = Throw.IfNullElseReturn(accessor, nameof(accessor));
    }

    public void Set(CommonStatus container)
    {
      // The recalculation runs before the write so that the stored copy carries the new MailStatus
      // values. It changes the caller's object in place.
      CalcStatuses(container);

      accessor.Set(container);
    }

    private void CalcStatuses(CommonStatus container)
    {
      var rootStatus = StatusStorageHelper.GetCommonLevel(container);

      foreach (var containerStatus in container.ContainerStatuses)
      {
        var collectorStatus = StatusStorageHelper.GetContainerLevel(container, containerStatus.Key);
        var itemStatus = StatusStorageHelper.GetItemLevelMap(container, containerStatus.Key);
        containerStatus.Value.MailStatus = StatusStorageHelper.AggregateStatuses(rootStatus, collectorStatus, StatusStorageHelper.AggregateStatuses(itemStatus.Values), containerStatus.Value.MailStatus);
      }
    }

    public CommonStatus Get()
    {
      return accessor.Get();
    }

    public void Delete()
    {
      accessor.Delete();
    }
  }
}
