/*
 * Holds per-DC event collection statistics for a domain and its root domain, plus whether
 * root-domain events should be collected. The values are set at construction and are only exposed
 * afterwards.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Ellavan.ADA.Common.EventCollector
{
    public class DomainEventStatisticContainer
    {
        private readonly Dictionary<string, DcEventCollectionStatistic> domainStatistic;
        private readonly Dictionary<string, DcEventCollectionStatistic> rootDomainStatistic;
        private readonly bool needCollectRootEvents;


        /// <summary>
        /// Starts with empty maps using default, case-sensitive keys, and root-domain collection
        /// off.
        /// </summary>
        public DomainEventStatisticContainer()
        {
           domainStatistic = new Dictionary<string, DcEventCollectionStatistic>();
           rootDomainStatistic = new Dictionary<string, DcEventCollectionStatistic>();
           needCollectRootEvents = false;
        }

        /// <summary>
        /// Stores the given dictionaries as they are, so the caller and this container share them.
        /// </summary>
        public DomainEventStatisticContainer(Dictionary<string, DcEventCollectionStatistic> domainStatistic, Dictionary<string, DcEventCollectionStatistic> rootDomainStatistic, bool needCollectRootEvents)
        {
            this.domainStatistic = domainStatistic;
            this.rootDomainStatistic = rootDomainStatistic;
            this.needCollectRootEvents = needCollectRootEvents;
        }

        public Dictionary<string, DcEventCollectionStatistic> DomainStatistic => domainStatistic;

        public Dictionary<string, DcEventCollectionStatistic> RootDomainStatistic => rootDomainStatistic;
        public bool NeedCollectRootEvents => needCollectRootEvents;
    }
}
