/*
 * Contract returning a mapping equality comparer for a given type string.
 */
namespace Ellavan.DataClassification.Core
{
  public interface IMonitoringPlanItemEqualityComparerFactory
  {
    IMonitoringPlanItemsMappingEqualityComparer EqualityComparer(string type);
  }
}
