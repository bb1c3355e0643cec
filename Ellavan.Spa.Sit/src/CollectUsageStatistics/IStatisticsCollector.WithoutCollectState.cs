/*
 * StartCollect, CancelCollect and IsCollectFinished drive and check a collection, and
 * GetCollectedStatistics returns SPAUsageStatistics.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Sit.Container.SitServiceManager;
using Ellavan.Spa.Sit.Host;

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    public interface IStatisticsCollector
    {
        void StartCollect();
        SPAUsageStatistics GetCollectedStatistics();
        void CancelCollect();
        bool IsCollectFinished();
    }
}
