// Written from its callers (171 HealthService, EventService, ConfigurationService, TaskService's
// host SpaInstanceHost; 172 HealthServiceClient, TaskServiceClient, ConfigurationServiceClient,
// StateInTimeServiceClient, StatisticsCollectorServiceClient): the WCF contracts of the on-premises
// SharePoint instance service (Ellavan.Spa.Services) that the host service (SpaServicesHost) calls.
// Only the operations those callers use.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core.Tasks;

namespace Ellavan.Spa.Services.Interfaces
{
    /// <summary>The health log summary of an instance: how many events of each level it holds.</summary>
    [ServiceContract]
    public interface IHealthService : IPingService
    {
        [OperationContract]
        IDictionary<LogEventLevel, uint> GetLogEventsSummary();
    }

    /// <summary>Takes the audit events that the SharePoint side pushes to the instance.</summary>
    [ServiceContract]
    public interface IEventService
    {
        [OperationContract]
        void AddEvents(ICollection<Event> events);
    }

    /// <summary>
    /// The state of a background task of an instance as the host sees it (172's TaskService reads
    /// Running and Finished; its background task manager, Running and Completed).
    /// </summary>
    public enum TaskStatus
    {
        Running,
        Completed,
        Finished
    }

    /// <summary>The background tasks of an instance (the default data collection, the synchronization).</summary>
    [ServiceContract]
    public interface ITaskService : IPingService
    {
        [OperationContract]
        ChangeSummaryReportParameters ScheduleDefaultDataCollectionTask(TimeSpan taskDelay, bool generateReport);

        [OperationContract]
        TaskStatus? GetDefaultDataCollectionTaskStatus();

        [OperationContract]
        TaskStatus? GetSynchronizationTaskStatus();

        [OperationContract]
        bool IsAgentDeploying();
    }

    /// <summary>The audit configuration of an instance: what is audited in the farm and how.</summary>
    [ServiceContract]
    public interface IConfigurationService : IPingService
    {
        [OperationContract] AuditConfiguration GetAuditConfiguration();
        [OperationContract] void SetAuditConfiguration(AuditConfiguration configuration, bool removeAll);
        [OperationContract] AuditConfiguration GetRealTimeConfiguration();
        [OperationContract] void SetRealTimeConfiguration(AuditConfiguration configuration);
        [OperationContract] CustomAuditItems GetSelectedAuditItems();
        [OperationContract] void SetSelectedAuditItems(CustomAuditItems configuration);
        [OperationContract] void SetDeliverySettings(DeliverySettings deliverySettings);
        [OperationContract] DeliverySettings GetDeliverySettings();
        [OperationContract] CommonConfiguration GetCommonConfiguration();
        [OperationContract] void SetCommonConfiguration(CommonConfiguration configuration);
        [OperationContract] void StartAudit();
        [OperationContract] void StopAudit();
        [OperationContract] void UpdateEventServiceConnection();
        [OperationContract] void ApplyCurrentConfiguration(bool removeAllSiteOperations);
    }
}

namespace Ellavan.Spa.Services.Interfaces.HostManagement
{
    /// <summary>The management channel of the host service: asks it to collect state in time now.</summary>
    [ServiceContract]
    public interface IHostManagement
    {
        [OperationContract]
        void ForceCollectSit(string containerId, string item);
    }
}
