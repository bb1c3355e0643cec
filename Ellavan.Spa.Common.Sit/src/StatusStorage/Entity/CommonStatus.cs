/*
 * Root serializable status: it inherits the per-context status lists and adds container statuses
 * keyed by string, which StatusAccessorLevelCalculateDecorator walks to set each MailStatus.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Entity
{
  [Serializable]
  internal class CommonStatus : ContextStatuses
  {
    private List<SerializableKeyValuePair<string, ContainerStatus>> containerStatuses = new List<SerializableKeyValuePair<string, ContainerStatus>>();

    public List<SerializableKeyValuePair<string, ContainerStatus>> ContainerStatuses
    {
      get { return containerStatuses; }
    }
  }
}
