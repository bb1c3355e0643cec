using System;
using System.Diagnostics;
using Ellavan.ADA.Common.Configurations;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EventCollector
{
    /// <summary>
    /// The collecting half of EventLogCollector (lost; written from StartCollectEvents and Wait): collects the
    /// domain controllers' event logs into the save path with DomainEventLogCollector2 and the native
    /// collector, then signals the waiting caller, also when collection fails.
    /// </summary>
    public partial class EventLogCollector
    {
        private void CollectEvents()
        {
            try
            {
                var repository = Repository.RepositoryFactory.CreateRepository(_logPath, _domainName, _scopeId);
                var stubFactory = new EventCollectorStubFactory(new EventCollectionStatisticManagerFactory(_scopeId, repository));
                DomainParameters domain = Singleton<DomainConfiguration>.Instance.GetDomainParameters(_domainName);
                using (var collector = new DomainEventLogCollector2(_collectionOptions, stubFactory, _logger,
                    name => new DomainControllersProviderCached().GetDomainControllers(name, null, true), null, _accessCreds, _forceCancelToken))
                {
                    collector.StartDump(_logPath, domain.DNSDomainName, domain.DNDomainName);
                    collector.WaitCollect(_collectionOptions.CollectOptions.TimestampFileName);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("EventLogCollector: collecting the events of {0} failed. {1}", _domainName, ex);
            }
            finally
            {
                _finishCollectingEvent.Set();
            }
        }
    }

    /// <summary>Makes the native event collector stubs, each with the scope's collection statistics.</summary>
    public class EventCollectorStubFactory : IEventCollectorStubFactory
    {
        private readonly IEventCollectionStatisticManagerFactory statisticManagerFactory;

        public EventCollectorStubFactory(IEventCollectionStatisticManagerFactory statisticManagerFactory)
        {
            this.statisticManagerFactory = statisticManagerFactory;
        }

        public IEventCollectorStub CreateStub()
        {
            return new EventCollectorNativeStub(statisticManagerFactory);
        }
    }
}
