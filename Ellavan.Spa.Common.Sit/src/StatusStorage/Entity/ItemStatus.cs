using System;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Entity
{
  /// <summary>
  /// Lost entity, written from its callers (ContainerStatus, the item status accessors): one item's
  /// context statuses, kept inside its container's record.
  /// </summary>
  [Serializable]
  internal class ItemStatus : ContextStatuses
  {
  }
}
