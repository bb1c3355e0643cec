/*
 * Supplies two separate consumers for usage statistics, one for SharePoint Online records and one
 * for Teams records; unlike its sibling consumers it is not disposable.
 */
using Ellavan.O365.Spa.Core.UsageStatistics;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.Collect.Consumer.UsageStatistics
{
    internal interface ICollectUsageStatisticsConsumer
    {
        IConsumer<SPOUsageStatistics> GetSpoCollectStatisticsConsumer();
        IConsumer<TeamsUsageStatistics> GetTeamsCollectStatisticsConsumer();
    }
}
