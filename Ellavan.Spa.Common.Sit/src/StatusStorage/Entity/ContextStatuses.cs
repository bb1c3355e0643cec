/*
 * Base for status entities: it maps a context string to its StatusState list, which
 * StatusClientStorageAccessor adds to and clears.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Entity
{
  [Serializable]
  internal abstract class ContextStatuses
  {
    private Dictionary<string, List<StatusState>> statuses = new Dictionary<string, List<StatusState>>();

    public Dictionary<string, List<StatusState>> Statuses
    {
      get { return statuses; }
    }
  }
}
