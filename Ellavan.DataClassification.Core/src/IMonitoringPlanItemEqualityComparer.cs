/*
 * Contract comparing a monitoring plan item with a source string in two ways.
 */
namespace Ellavan.DataClassification.Core
{
  public interface IMonitoringPlanItemEqualityComparer
  {
    bool Equals(MonitoringPlanItem item, string source);

    bool Contains(MonitoringPlanItem item, string source);
  }
}
