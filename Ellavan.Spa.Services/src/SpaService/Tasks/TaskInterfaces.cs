// Written from their callers and implementers in this assembly (BackgroundTaskManager, ServiceHostProxy,
// SpaInstanceHost, CustomServiceHost, SitInstanceManager, the synchronization tasks): the interfaces of
// the instance's own parts, lost from the decompiled tree. Only the members called.
using System;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager;
using TaskStatus = Ellavan.Spa.Common.Core.Tasks.TaskStatus;

namespace Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager
{
    /// <summary>The instance's background tasks as its task service and host see them.</summary>
    public interface IBackgroundTaskManager : Ellavan.Spa.Common.Core.Tasks.IBackgroundTaskManager, IDisposable
    {
        Ellavan.Spa.Common.Core.Tasks.ChangeSummaryReportParameters ScheduleDefaultDataCollectionTask(TimeSpan wait, bool applyEtalonArchiveCleanup);

        TaskStatus? GetDefaultDataCollectionTaskStatus();

        TaskStatus? GetSynchronizationDataCollectionTaskStatus();

        bool IsAgentDeploying();

        /// <summary>Waits for the initialization task; false when it did not run (SitInstanceManager's item predicate).</summary>
        bool WaitForInitializationTaskExecution();

        /// <summary>Deploys the SharePoint-side agent when it is missing (SitInstanceManager's item cleanup).</summary>
        void DeployAgentIfNeeded(CancellationToken cancellationToken);
    }

    /// <summary>An event writer to files, with the event cache of the same events.</summary>
    internal interface ISharePointEventFileWriter<TEvent, TCustomEvent> : Ellavan.Spa.Core.Audit.ISharePointEventWriter<TEvent, TCustomEvent>
    {
        Ellavan.Spa.Common.Data.IFileDataSetWriter<TEvent> EventFileWriter { get; }
    }
}

namespace Ellavan.Spa.Services.SpaService.Tasks
{
    /// <summary>Deploys the SharePoint-side agent when the farm lacks the version the instance needs.</summary>
    public interface IAgentManager
    {
        void DeployAgentIfNeeded(CancellationToken cancellationToken);
    }

}

namespace Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager
{
    /// <summary>The stored state of the instance's state-in-time collect task.</summary>
    public interface ISitInstanceManagerStatusProvider
    {
        SitInstanceManagerStatus GetInitialState();

        SitInstanceManagerStatus GetState();

        void SetState(InstanceTaskStates state);
    }
}

namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>Hands the host parameters to the service hosts of one service type.</summary>
    internal interface IServiceParametersProvider
    {
        HostParameters GetParameters(Type serviceType);
    }

    /// <summary>Brings SharePoint's audit settings in line with the instance's audit-item tree.</summary>
    internal interface IConfigurationSynchronizer
    {
        bool SynchronizeOnlyWhenChanged { get; set; }

        bool ForceUpdateConfiguration { get; set; }

        void Synchronize();
    }

    /// <summary>What the instance's background tasks are built from (ServiceHostProxy's InternalData).</summary>
    internal interface IInitializationData
    {
        IManagedObjectConfiguration ManagedObjectConfiguration { get; }
        IConsoleConfiguration ConsoleConfiguration { get; }
        Ellavan.Spa.Core.Audit.CacheDataManager CacheDataManager { get; }
        Ellavan.Spa.Common.Core.ManagedObject ManagedObject { get; }
        Func<string> GetItemValueFunc { get; }
        ILicenseManager LicenseManager { get; }
        HostItemKey ItemKey { get; }
        HostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager { get; }
        Ellavan.Spa.Common.Data.IFileDataSetWriter<Ellavan.SharePoint.Audit.Services.Interfaces.Event> AuditEventWriter { get; }
        Ellavan.Spa.Common.Data.IFileDataSetWriter<Ellavan.SharePoint.Audit.Services.Interfaces.SecurityEvent> SecurityEventWriter { get; }
        Ellavan.Spa.Common.Data.IFileDataSetWriter<Ellavan.SharePoint.Audit.Services.Interfaces.ViewEvent> ViewEventWriter { get; }
        Ellavan.Spa.Common.Core.Health.IHealthDataProvider HealthProvider { get; }
        Ellavan.Spa.Core.AuditArchive.AuditArchiveDataFactory AuditArchiveDataFactory { get; }
    }
}
