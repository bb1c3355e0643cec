/*
 * Contract with a try-read of status, a cache update and a new-data check.
 */
namespace Ellavan.DataClassification.Core
{
  public interface ISitStatusReader
  {
    bool TryReadSitStatus();

    void UpdateCache();

    bool HasNewSitData();
  }
}
