/*
 * Builds consumers for SPO and Teams usage statistics. Each getter makes a new chain: a
 * StatisticsSender and a StatisticsConsumer for the converted statistics type, wrapped in a
 * ConsumerAdapter. The adapter runs incoming items through the matching converter and then hands
 * them to that consumer. The Guid given to the constructor is passed to every sender built here.
 */
using System;

using Ellavan.O365.Spa.Core.UsageStatistics;
using Ellavan.O365.Spa.Sit.CollectUsageStatistics.SPO;
using Ellavan.O365.Spa.Sit.CollectUsageStatistics.Teams;
using Ellavan.O365.Spa.Sit.CollectUsageStatistics.Teams.Model;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Core.UsageStatistics;

namespace Ellavan.O365.Spa.Sit.Collect.Consumer.UsageStatistics
{
    internal class CollectUsageStatisticsConsumer : ICollectUsageStatisticsConsumer
    {
        private readonly Guid _id;

        public CollectUsageStatisticsConsumer(Guid id)
        {
            _id = id;
        }


        public IConsumer<SPOUsageStatistics> GetSpoCollectStatisticsConsumer()
        {
            var converter = new SPOStatisticsConverter();
            var consumer = new StatisticsConsumer<SPOStatistics>(new StatisticsSender<SPOStatistics>(_id));
            // The adapter's type arguments pair the type callers supply with the converted type
            // that the inner consumer expects.
            return new ConsumerAdapter<SPOUsageStatistics, SPOStatistics>(consumer, converter);
        }

        public IConsumer<TeamsUsageStatistics> GetTeamsCollectStatisticsConsumer()
        {
            var converter = new TeamsStatisticsConverter();
            var consumer = new StatisticsConsumer<AllTeamsStatistics>(new StatisticsSender<AllTeamsStatistics>(_id));
            return new ConsumerAdapter<TeamsUsageStatistics, AllTeamsStatistics>(consumer, converter);
        }
    }
}
