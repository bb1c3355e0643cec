// Written from its callers (171 ConfigurationService, ConfigurationSynchronizer, BackgroundTaskManager,
// DefaultDataCollectionTask, StoreEventsTask, ServiceHostProxy; 147's usage-statistics collector): the
// common settings of an instance (what is audited and how often the instance works), carried by its
// configuration contract, and the settings they hold. Only the members those callers read.
using System;
using System.Runtime.Serialization;
using Ellavan.Spa.Services.Interfaces.StateInTime;

namespace Ellavan.Spa.Services.Interfaces
{
    /// <summary>How long the instance keeps SharePoint's audit events at SharePoint (deleted after that when enabled).</summary>
    [DataContract]
    public class SharePointEventRetention
    {
        public SharePointEventRetention()
        {
        }

        public SharePointEventRetention(SharePointEventRetention other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            Enabled = other.Enabled;
            Period = other.Period;
        }

        [DataMember] public bool Enabled { get; set; }
        [DataMember] public TimeSpan Period { get; set; } = TimeSpan.FromDays(30);
    }

    /// <summary>The computer the SharePoint-side agent is deployed to.</summary>
    [DataContract]
    public class DeployConfiguration
    {
        public DeployConfiguration()
        {
        }

        public DeployConfiguration(DeployConfiguration other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            TargetComputer = other.TargetComputer;
        }

        [DataMember] public string TargetComputer { get; set; }
    }

    [DataContract]
    public class CommonConfiguration
    {
        public CommonConfiguration()
        {
        }

        /// <summary>A copy (its settings objects copied too).</summary>
        public CommonConfiguration(CommonConfiguration other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            IsProviderEnabled = other.IsProviderEnabled;
            AuditContentEvents = other.AuditContentEvents;
            AuditSecurityEvents = other.AuditSecurityEvents;
            AuditAllFarm = other.AuditAllFarm;
            AuditViewAllFarm = other.AuditViewAllFarm;
            AutomaticAuditConfiguration = other.AutomaticAuditConfiguration;
            DefaultSiteCollectionLogRetention = other.DefaultSiteCollectionLogRetention;
            ViewConfiguration = new ViewConfiguration(other.ViewConfiguration ?? new ViewConfiguration());
            SharePointEventRetention = new SharePointEventRetention(other.SharePointEventRetention ?? new SharePointEventRetention());
            MaxThreadsForSites = other.MaxThreadsForSites;
            SaveCachePeriod = other.SaveCachePeriod;
            ConfigurationTimePeriod = other.ConfigurationTimePeriod;
            SynchronizeTimePeriod = other.SynchronizeTimePeriod;
            SynchronizationTaskWaitTimeout = other.SynchronizationTaskWaitTimeout;
            DailyForceUpdate = other.DailyForceUpdate;
            AsyncSetAudit = other.AsyncSetAudit;
            AsyncSetAuditTimeout = other.AsyncSetAuditTimeout;
            CentralAdministrationUrl = other.CentralAdministrationUrl;
            CollectGroupMemberships = other.CollectGroupMemberships;
            CollectSnapshot = other.CollectSnapshot;
            DeployConfiguration = new DeployConfiguration(other.DeployConfiguration ?? new DeployConfiguration());
        }

        /// <summary>Where the instance deploys its SharePoint-side agent (171's deploy error names the computer).</summary>
        [DataMember] public DeployConfiguration DeployConfiguration { get; set; } = new DeployConfiguration();

        /// <summary>Audit is on (StartAudit) or off (StopAudit).</summary>
        [DataMember] public bool IsProviderEnabled { get; set; }
        [DataMember] public bool AuditContentEvents { get; set; }
        [DataMember] public bool AuditSecurityEvents { get; set; }
        /// <summary>Content of the whole farm is audited (not only the chosen objects).</summary>
        [DataMember] public bool AuditAllFarm { get; set; }
        [DataMember] public bool AuditViewAllFarm { get; set; }
        /// <summary>The instance sets SharePoint's audit settings itself.</summary>
        [DataMember] public bool AutomaticAuditConfiguration { get; set; }
        /// <summary>Days SharePoint keeps a site collection's audit log.</summary>
        [DataMember] public int DefaultSiteCollectionLogRetention { get; set; }
        [DataMember] public ViewConfiguration ViewConfiguration { get; set; } = new ViewConfiguration();
        [DataMember] public SharePointEventRetention SharePointEventRetention { get; set; } = new SharePointEventRetention();
        [DataMember] public uint MaxThreadsForSites { get; set; } = 1;
        /// <summary>How often the event cache is saved.</summary>
        [DataMember] public TimeSpan SaveCachePeriod { get; set; } = TimeSpan.FromMinutes(5);
        /// <summary>The wait before the next configuration task; negative stops it.</summary>
        [DataMember] public TimeSpan ConfigurationTimePeriod { get; set; } = TimeSpan.FromHours(1);
        [DataMember] public TimeSpan SynchronizeTimePeriod { get; set; } = TimeSpan.FromMinutes(15);
        [DataMember] public TimeSpan SynchronizationTaskWaitTimeout { get; set; } = TimeSpan.FromMinutes(30);
        [DataMember] public bool DailyForceUpdate { get; set; }
        [DataMember] public bool AsyncSetAudit { get; set; }
        /// <summary>Milliseconds an asynchronous set-audit call may take.</summary>
        [DataMember] public int AsyncSetAuditTimeout { get; set; } = 3600000;
        [DataMember] public string CentralAdministrationUrl { get; set; }
        [DataMember] public bool CollectGroupMemberships { get; set; }
        [DataMember] public bool CollectSnapshot { get; set; }
    }
}

namespace Ellavan.Spa.Services.Interfaces.StateInTime
{
    /// <summary>Whether views are audited, and on subwebs too.</summary>
    [DataContract]
    public class ViewConfiguration
    {
        public ViewConfiguration()
        {
        }

        public ViewConfiguration(ViewConfiguration other)
        {
            Enabled = other.Enabled;
            AuditChildWebSites = other.AuditChildWebSites;
        }

        [DataMember] public bool Enabled { get; set; }
        [DataMember] public bool AuditChildWebSites { get; set; }
    }
}
