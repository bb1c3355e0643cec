/*
 * Per-container status holding the inherited context lists, a MailStatus that
 * StatusAccessorLevelCalculateDecorator overwrites on Set, and item statuses keyed by HostItemKey.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Entity
{
  [Serializable]
  internal class ContainerStatus : ContextStatuses
  {
    private StatusLevel mailStatus;
    /// <summary>
    /// A list of pairs, unlike a dictionary, does not enforce unique keys.
    /// </summary>
    private List<SerializableKeyValuePair<HostItemKey, ItemStatus>> itemStatuses = new List<SerializableKeyValuePair<HostItemKey, ItemStatus>>();

    public StatusLevel MailStatus
    {
      get { return mailStatus; }
      set { mailStatus = value; }
    }

    public List<SerializableKeyValuePair<HostItemKey, ItemStatus>> ItemStatuses
    {
      get { return itemStatuses; }
    }
  }
}
