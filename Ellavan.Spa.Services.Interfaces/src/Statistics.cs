// Written from its callers (147 ContainerCollectStatisticsManager, StatisticsCollector,
// SPAStatisticsConverter; 172 StatisticsCollectorServiceClient): the usage-statistics contract of
// the SharePoint-side Spa service. Its result type keeps the namespace the callers name
// (Ellavan.Spa.Sit.CollectUsageStatistics) but stands here, with the contract that carries it, since
// Ellavan.Spa.Sit itself uses this contract.
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using Ellavan.Spa.Sit.CollectUsageStatistics;

namespace Ellavan.Spa.Services.Interfaces
{
    [ServiceContract]
    public interface IStatisticsCollectorService : IPingService
    {
        [OperationContract]
        void StartCollect(Guid sessionId);

        /// <summary>False while the collect of that item has not finished.</summary>
        [OperationContract]
        bool TryGetCollectedStatistics(Guid sessionId, out SPAUsageStatistics result);

        [OperationContract]
        void CancelCollect(Guid sessionId);
    }
}

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    /// <summary>Usage statistics of one scope item; a count the collect could not get stays null.</summary>
    [DataContract]
    public class SPAUsageStatistics
    {
        [DataMember]
        public string ItemId { get; set; }

        [DataMember]
        public string ContainerId { get; set; }

        /// <summary>Megabytes used by the audited site collections.</summary>
        [DataMember]
        public long? StorageUsage { get; set; }

        [DataMember]
        public long? SiteCollectionsCount { get; set; }

        [DataMember]
        public string SharePointVersion { get; set; }

        public override string ToString()
        {
            return string.Format("ItemId: {0}, ContainerId: {1}, StorageUsage: {2}, SiteCollectionsCount: {3}, SharePointVersion: {4}",
                ItemId, ContainerId, StorageUsage, SiteCollectionsCount, SharePointVersion);
        }
    }
}
