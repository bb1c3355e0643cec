// Written from its callers (171 ConfigurationService, ConfigurationSynchronizer; 147's service-side
// usage-statistics collector): the audit operations the SharePoint-side configuration service sets on
// a site collection, what it reports back per object, the faults it raises and the omission rules of
// the instance. Only the members those callers use.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using EllaVan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>The security changes SharePoint audits on a site collection.</summary>
    [Flags]
    [DataContract]
    public enum SecurityOperations
    {
        [EnumMember] None = 0,
        [EnumMember] SecurityChange = 1,
        [EnumMember] GroupChange = 2,
        [EnumMember] PermissionLevelChange = 4,
        [EnumMember] All = SecurityChange | GroupChange | PermissionLevelChange
    }

    /// <summary>
    /// What is audited on (or left out of audit for) a chosen object: its content or its views. The
    /// instance service names them Content and ViewApi, the usage-statistics collector USAGE and VIEW.
    /// </summary>
    [Flags]
    [DataContract]
    public enum SharePointAuditType
    {
        [EnumMember] NONE = 0,
        [EnumMember] Content = 1,
        [EnumMember] ViewApi = 2,
        USAGE = Content,
        VIEW = ViewApi
    }

    /// <summary>The content operations SharePoint audits.</summary>
    [Flags]
    [DataContract]
    public enum AuditOperation
    {
        [EnumMember] None = 0,
        [EnumMember] CheckOut = 1,
        [EnumMember] CheckIn = 2,
        [EnumMember] View = 4,
        [EnumMember] Delete = 8,
        [EnumMember] Update = 16,
        [EnumMember] ProfileChange = 32,
        [EnumMember] ChildDelete = 64,
        [EnumMember] SchemaChange = 128,
        [EnumMember] Undelete = 256,
        [EnumMember] Workflow = 512,
        [EnumMember] Copy = 1024,
        [EnumMember] Move = 2048,
        [EnumMember] Search = 4096
    }

    /// <summary>The errors SharePoint reported for one operation.</summary>
    [DataContract]
    public class AuditOperationStatus
    {
        [DataMember] public List<string> Errors { get; set; } = new List<string>();
    }

    /// <summary>A single setting (view audit, log retention) and its status.</summary>
    [DataContract]
    public class SingleOperationStatus<T>
    {
        [DataMember] public T Operation { get; set; }
        [DataMember] public AuditOperationStatus Status { get; set; } = new AuditOperationStatus();
    }

    /// <summary>What happened to the settings of one object (site collection, web, list, item).</summary>
    [DataContract]
    public class MonitoredItemStatus
    {
        /// <summary>Set when the object itself could not be reached; the operations were then not tried.</summary>
        [DataMember] public string ObjectError { get; set; }
        [DataMember] public Dictionary<AuditOperation, AuditOperationStatus> Operations { get; set; } = new Dictionary<AuditOperation, AuditOperationStatus>();
        [DataMember] public Dictionary<SecurityOperations, AuditOperationStatus> SecurityOperations { get; set; } = new Dictionary<SecurityOperations, AuditOperationStatus>();
        [DataMember] public SingleOperationStatus<bool> ViewOperation { get; set; }
        [DataMember] public SingleOperationStatus<int> AuditLogRetention { get; set; }

        public bool IsObjectError()
        {
            return !string.IsNullOrEmpty(ObjectError);
        }
    }

    /// <summary>The status of every object of one side (added or removed) of a set-audit call.</summary>
    [DataContract]
    public class AuditConfigurationStatus
    {
        [DataMember] public Dictionary<SiteKey, MonitoredItemStatus> SiteItems { get; set; } = new Dictionary<SiteKey, MonitoredItemStatus>();
        [DataMember] public Dictionary<WebSiteKey, MonitoredItemStatus> WebItems { get; set; } = new Dictionary<WebSiteKey, MonitoredItemStatus>();
        [DataMember] public Dictionary<ListKey, MonitoredItemStatus> ListItems { get; set; } = new Dictionary<ListKey, MonitoredItemStatus>();
        [DataMember] public Dictionary<ListItemKey, MonitoredItemStatus> ListItemItems { get; set; } = new Dictionary<ListItemKey, MonitoredItemStatus>();
    }

    /// <summary>The audit settings of one web.</summary>
    [DataContract]
    public class WebAuditConfiguration
    {
        [DataMember] public WebSiteKey Id { get; set; }
        /// <summary>Null leaves the web's view audit as it is.</summary>
        [DataMember] public bool? AuditView { get; set; }
        [DataMember] public List<AuditOperation> Operations { get; set; } = new List<AuditOperation>();
    }

    /// <summary>Who or what a farm object could not be found for.</summary>
    [DataContract] public class FarmNotFoundException { [DataMember] public Guid FarmId { get; set; } }
    [DataContract] public class WebApplicationNotFoundException { [DataMember] public Guid WebApplicationId { get; set; } }
    [DataContract] public class SiteNotFoundException { [DataMember] public Guid SiteId { get; set; } }
}

namespace EllaVan.SharePoint.Audit.Services.Interfaces
{
    using System;
    using System.Runtime.Serialization;
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;

    [DataContract] public class ListItemKey { [DataMember] public ListKey ListKey { get; set; } [DataMember] public int Id { get; set; } }
}

namespace Ellavan.SharePoint.Audit.Services.Interfaces.Omits
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What an omission rule leaves out. The instance service and the usage-statistics collector name
    /// the same actions differently (LogicalOr / ExcludedFromReports: audit and reports,
    /// SkipNext / ExcludedFromViewReports: view events, SkipAll / ExcludedFromAll: everything).
    /// </summary>
    [DataContract]
    public enum OmitAction
    {
        [EnumMember] LogicalOr = 0,
        [EnumMember] SkipNext = 1,
        [EnumMember] SkipAll = 2,
        ExcludedFromReports = LogicalOr,
        ExcludedFromViewReports = SkipNext,
        ExcludedFromAll = SkipAll
    }

    /// <summary>One omission rule: a url, who made it and what it leaves out.</summary>
    [DataContract]
    public class OmitRule
    {
        [DataMember] public string UrlOmit { get; set; }
        [DataMember] public string WhoOmit { get; set; }
        [DataMember] public OmitAction Action { get; set; }
    }
}
