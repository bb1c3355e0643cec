// Written from its callers (147 StateInTimeServiceProxy, SitCollector, SitCollectorFactory,
// BackgroundTaskManager, SitServiceManager; 171 StateInTimeService): the state-in-time contract of
// the SharePoint-side Spa service, through which the console side starts, polls and cancels a
// collect on its host.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Ellavan.Spa.Services.Interfaces.StateInTime;

namespace Ellavan.Spa.Services.Interfaces
{
    /// <summary>The state of the collect task on the service host.</summary>
    [DataContract]
    public enum InstanceTaskStates
    {
        [EnumMember] Idle,
        [EnumMember] Starting,
        [EnumMember] Active,
        [EnumMember] Canceling,
        [EnumMember] Cancelled,
        [EnumMember] Faulted,
        /// <summary>The task finished and waits before it may run again.</summary>
        [EnumMember] Backoff,
        // The states 171's SitInstanceManager sets on its own collect task.
        [EnumMember] Running,
        [EnumMember] Waiting,
        [EnumMember] Completed,
        [EnumMember] Failed
    }

    /// <summary>The level of the last collect's status as the service host reports it.</summary>
    [DataContract]
    public enum LogEventLevel
    {
        [EnumMember] Off,
        [EnumMember] Stop,
        [EnumMember] Trace,
        [EnumMember] Info,
        [EnumMember] Warn,
        [EnumMember] Error,
        [EnumMember] Fatal
    }

    [ServiceContract]
    public interface IStateInTimeService : IPingService
    {
        [OperationContract]
        LogEventLevel GetCollectStatusLevel();

        [OperationContract]
        List<string> GetAvailableSnapshots();

        [OperationContract]
        InstanceTaskStates GetTaskState();

        /// <summary>False when the host does not take the start (a collect already runs).</summary>
        [OperationContract]
        bool StartCollect(SitConfiguration configuration);

        [OperationContract]
        bool CancelCollect();
    }
}

namespace Ellavan.Spa.Services.Interfaces.StateInTime
{
    /// <summary>The collect settings of one scope item, handed to the host with StartCollect.</summary>
    [DataContract]
    public class SitConfiguration
    {
        [DataMember]
        public bool AllFarm { get; set; }

        [DataMember]
        public bool CollectListItems { get; set; }

        [DataMember]
        public bool CollectShareByLinkObjects { get; set; }

        [DataMember]
        public int ListItemQueryRowLimit { get; set; }

        [DataMember]
        public int ThreadCount { get; set; }

        [DataMember]
        public TimeSpan CollectPeriod { get; set; }

        [DataMember]
        public int ResolveAdThreadCount { get; set; }

        [DataMember]
        public bool ResolveAdOnAgent { get; set; }

        [DataMember]
        public int ResolveAdRowLimit { get; set; }

        [DataMember]
        public int ResolveAdRetryTimeout { get; set; }
    }
}
