/*
 * Contract that checks an object's source or existence against monitoring plan items, and returns
 * the matching item for an object.
 */
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
  public interface IMonitoringPlanItemsMappingEqualityComparer
  {
    bool HasSupportedSource(DataClassificationObject dcDataSource, IEnumerable<MonitoringPlanItem> items);

    bool ItemExists(DataClassificationObject dcObject, IEnumerable<MonitoringPlanItem> items);

    MonitoringPlanItem MonitoringPlanItem(DataClassificationObject dcObject, IEnumerable<MonitoringPlanItem> items);
  }
}
