// Written from its callers (SpaInstanceHost hosts it; 172's StatisticsCollectorServiceClient calls it):
// the instance's usage-statistics collects, one collector (147) per session, made by the factory
// the host parameters hold.
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaService;
using Ellavan.Spa.Sit.CollectUsageStatistics;

namespace Ellavan.Spa.Services
{
    [ErrorHandlerBehavior(typeof(ErrorHandler<DefaultLogManager>), DefaultExceptionType = typeof(ServerRuntimeException))]
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal sealed class StatisticsCollectorService : IStatisticsCollectorService, IPingService
    {
        private static readonly ILog LogThis = LogManager.GetCurrentClassLogger();

        /// <summary>The running and finished collects by session; shared by the service instances of the process.</summary>
        private static readonly ConcurrentDictionary<Guid, IStatisticsCollector> Collectors = new ConcurrentDictionary<Guid, IStatisticsCollector>();

        private readonly IContextCreationPolicy<IStatisticsCollector, Guid> collectorFactory;

        public StatisticsCollectorService()
            : this(CustomServiceHostBase.GetParameters(OperationContext.Current, true).StatisticsCollectorFactory)
        {
        }

        public StatisticsCollectorService(IContextCreationPolicy<IStatisticsCollector, Guid> collectorFactory)
        {
            this.collectorFactory = collectorFactory ?? throw new ArgumentNullException(nameof(collectorFactory));
        }

        /// <summary>A session already collecting is left as it is.</summary>
        public void StartCollect(Guid sessionId)
        {
            var collector = Collectors.GetOrAdd(sessionId, id => collectorFactory.Create(id));
            if (collector.CollectState == CollectStatisticsState.NotStarted)
                collector.StartCollect();
        }

        /// <summary>True with the statistics once the session's collect finished; the session is then forgotten.</summary>
        public bool TryGetCollectedStatistics(Guid sessionId, out SPAUsageStatistics result)
        {
            result = null;
            if (!Collectors.TryGetValue(sessionId, out var collector))
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "No statistics collect for session {0}.", sessionId));
            switch (collector.CollectState)
            {
                case CollectStatisticsState.Finished:
                    result = collector.GetCollectedStatistics();
                    Collectors.TryRemove(sessionId, out _);
                    return true;
                case CollectStatisticsState.Failed:
                case CollectStatisticsState.Cancelled:
                    Collectors.TryRemove(sessionId, out _);
                    throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The statistics collect of session {0} ended: {1}.", sessionId, collector.CollectState));
                default:
                    return false;
            }
        }

        public void CancelCollect(Guid sessionId)
        {
            if (Collectors.TryRemove(sessionId, out var collector))
                collector.CancelCollect();
        }

        void IPingService.Ping()
        {
            LogThis.Trace("Ping");
        }
    }
}
