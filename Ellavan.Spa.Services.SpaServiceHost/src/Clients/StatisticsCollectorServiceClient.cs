/*
 * Client for the statistics collector service. Every operation forwards to the channel keyed by a
 * session Guid, and Ping casts the channel to IPingService.
 */
using System;

using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
    internal class StatisticsCollectorServiceClient : Ellavan.Spa.Common.Services.ClientBaseEx<IStatisticsCollectorService>, IStatisticsCollectorService, IPingService
    {
        /// <summary>The endpoint comes from the instance program's configuration file (ServiceClientFactory).</summary>
        public StatisticsCollectorServiceClient(System.Configuration.Configuration configuration)
            : base(configuration)
        {
        }

        public void StartCollect(Guid sessionId)
        {
            Channel.StartCollect(sessionId);
        }

        /// <summary>
        /// The out value is assigned by the channel call itself, so result is whatever the service
        /// returned, even when success is false.
        /// </summary>
        public bool TryGetCollectedStatistics(Guid sessionId, out Ellavan.Spa.Sit.CollectUsageStatistics.SPAUsageStatistics result)
        {
            bool success = Channel.TryGetCollectedStatistics(sessionId, out result);
            return success;
        }

        public void CancelCollect(Guid sessionId)
        {
            Channel.CancelCollect(sessionId);
        }

        /// <summary>
        /// Unlike the other clients, Ping here is public rather than explicit, so it can be called
        /// directly on this class.
        /// </summary>
        public void Ping()
        {
            ((IPingService)Channel).Ping();
        }
    }
}
