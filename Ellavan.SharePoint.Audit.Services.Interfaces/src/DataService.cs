// Written from its callers (171 ManagementService, ConfigurationService, ConfigurationSynchronizer,
// StoreEventsTask, SitInstanceManager; 147's service-side usage-statistics collector): the data and
// audit-configuration contracts of the SharePoint-side service (the farm walk, the audit, security
// and view events, and the SOAP audit configuration). Only the members those callers use.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
using EllaVan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [ServiceContract]
    public interface ISharePointDataService
    {
        [OperationContract] Farm GetFarm();
        [OperationContract] ICollection<WebApplication> GetWebApplications(Guid farmId);
        [OperationContract] ICollection<Site> GetSites(Guid webAppId);
        [OperationContract] WebSite GetRootWebSite(SiteKey siteKey);
        [OperationContract] ICollection<WebSiteConfiguration> GetAllWebSites(SiteKey siteKey);
        [OperationContract] ICollection<WebSite> GetChildWebSites(WebSiteKey webSiteKey);
        [OperationContract] ICollection<List> GetLists(WebSiteKey webSiteKey, HashSet<ListTemplateType> includeFilter, HashSet<ListTemplateType> excludeFilter);
        [OperationContract] ListItemCollection GetChildItems(ListKey listKey, uint maxItems);
        [OperationContract] ListItemCollection GetNextChildItems(ListKey listKey, uint maxItems, string lastPageInfo);
        [OperationContract] ListItemCollection GetFolderChildItems(FolderKey folderKey, uint maxItems);
        [OperationContract] ListItemCollection GetFolderNextChildItems(FolderKey folderKey, uint maxItems, string lastPageInfo);
        [OperationContract] ICollection<BlockedSolution> GetBlockedSolutions(Guid farmId);
        [OperationContract] SecurityEventCollection GetSecurityEvents(SecurityEventFilter filter);
        [OperationContract] HashSet<SharePointGroup> GetGroups(SiteKey siteKey);
        [OperationContract] HashSet<SharePointRole> GetRoles(SiteKey siteKey);
        [OperationContract] SiteCollectionConfiguration GetSiteConfiguration(SiteKey siteKey);
        [OperationContract] AuditEventCollection GetAuditEvents(AuditEventFilter filter);
        [OperationContract] ViewEventCollection GetViewEvents(ViewEventFilter filter);
        [OperationContract] ICollection<SiteData> GetSitesData(Guid webAppId, HashSet<Guid> sites);
        [OperationContract] ICollection<WebAppData> GetWebAppsData(Guid farmId);
        [OperationContract] FarmData GetFarmData(Guid farmId);
        [OperationContract] ICollection<ServerData> GetServersData(Guid farmId);
        [OperationContract] string GetServiceForestName();
        [OperationContract] string GetServiceMachineName();
        [OperationContract] Version GetSharePointPackageVersion();
        [OperationContract] Version GetSharePointBuildVersion();
        [OperationContract] WebApplication GetWebApplicationByUrl(Guid farmId, string url);
        [OperationContract] Site GetSiteCollectionByUrl(Guid farmId, string url);
        [OperationContract] WebSiteConfiguration GetWebSiteByUrl(Guid farmId, string url);
        [OperationContract] WebApplication GetParentWebApplication(Guid farmId, Guid siteId);
        [OperationContract] WebApplication GetCentralAdminWebApp(Guid farmId);
        [OperationContract] int DeleteEvents(SiteKey site, DateTime endTime);
    }

    /// <summary>One audit event of a site collection.</summary>
    [DataContract]
    public class Event
    {
        [DataMember] public Guid SiteId { get; set; }
        [DataMember] public DateTime Occurred { get; set; }
    }
    [DataContract] public class SecurityEvent : Event { }
    [DataContract] public class ViewEvent : Event { }

    /// <summary>The events of one site collection after a time.</summary>
    [DataContract]
    public class AuditEventFilter
    {
        [DataMember] public SiteKey SiteKey { get; set; }
        [DataMember] public DateTime StartTime { get; set; }
    }
    [DataContract] public class SecurityEventFilter : AuditEventFilter { }
    [DataContract] public class ViewEventFilter : AuditEventFilter { }

    [DataContract] public class AuditEventCollection { [DataMember] public List<Event> Events { get; set; } = new List<Event>(); }
    [DataContract] public class SecurityEventCollection { [DataMember] public List<SecurityEvent> Events { get; set; } = new List<SecurityEvent>(); }
    [DataContract] public class ViewEventCollection { [DataMember] public List<ViewEvent> Events { get; set; } = new List<ViewEvent>(); }

    /// <summary>The state of the asynchronous set-audit operation on the SharePoint side.</summary>
    [DataContract]
    public enum AsyncState { [EnumMember] Unknown, [EnumMember] Running, [EnumMember] Completed }

    /// <summary>The audit settings sent to SharePoint: one entry per audited site collection.</summary>
    [DataContract]
    public class AuditConfiguration
    {
        [DataMember] public List<SiteAuditConfiguration> SiteConfigurations { get; set; } = new List<SiteAuditConfiguration>();
    }

    [DataContract]
    public class SiteAuditConfiguration
    {
        [DataMember] public SiteKey Id { get; set; }
        /// <summary>Null leaves the site collection's security audit as it is.</summary>
        [DataMember] public SecurityOperations? SecurityOperations { get; set; }
        /// <summary>Days; null leaves the site collection's audit log retention as it is.</summary>
        [DataMember] public int? AuditLogTrimmingRetention { get; set; }
        /// <summary>The content operations audited on the site collection (171's AuditConfigurationConverter).</summary>
        [DataMember] public List<AuditOperation> Operations { get; set; } = new List<AuditOperation>();
        [DataMember] public List<WebAuditConfiguration> WebConfigurations { get; set; } = new List<WebAuditConfiguration>();
    }

    /// <summary>What SharePoint reports back for a set-audit call.</summary>
    [DataContract]
    public class AuditConfigurationUpdateResult
    {
        [DataMember] public AuditConfigurationStatus AddedConfiguration { get; set; } = new AuditConfigurationStatus();
        [DataMember] public AuditConfigurationStatus RemovedConfiguration { get; set; } = new AuditConfigurationStatus();
    }

    [ServiceContract]
    public interface IConfigurationService
    {
        [OperationContract] AuditConfigurationUpdateResult SetAuditConfiguration(AuditConfiguration configuration, bool removeAllSiteOperations, AuditConfiguration removedConfiguration);
        [OperationContract] void SetAuditConfigurationAsync(AuditConfiguration configuration, bool removeAllSiteOperations, AuditConfiguration removedConfiguration);
        [OperationContract] AuditConfigurationUpdateResult GetAsyncSetAuditOperationResult();
        [OperationContract] AsyncState GetAsyncSetAuditOpeationState();
        [OperationContract] AuditConfiguration GetAuditConfiguration();
        /// <summary>Hands the SharePoint side the event receiver's configuration (the file's text; 171 ConfigurationService).</summary>
        [OperationContract] void SetEventServiceConfiguration(string configuration);
    }
}

/// <summary>
/// The farm objects the data service hands out. They stand under this namespace (the one
/// ManagementService imports beside Ellavan.SharePoint.Audit.Services.Interfaces), apart from the
/// state-in-time objects of the same names that 147's snapshot code reads.
/// </summary>
namespace EllaVan.SharePoint.Audit.Services.Interfaces
{
    using System;
    using System.Runtime.Serialization;
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;

    [DataContract] public class Farm { [DataMember] public Guid Id { get; set; } [DataMember] public string Name { get; set; } }
    [DataContract] public class WebApplication { [DataMember] public Guid Id { get; set; } [DataMember] public string Name { get; set; } [DataMember] public string Url { get; set; } [DataMember] public bool IsCentralAdministration { get; set; } }
    [DataContract] public class Site
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Url { get; set; }
        [DataMember] public string Title { get; set; }
        /// <summary>Bytes the site collection stores.</summary>
        [DataMember] public long StorageUsage { get; set; }
        [DataMember] public bool IsReadOnly { get; set; }
    }
    [DataContract] public class WebSite { [DataMember] public Guid Id { get; set; } [DataMember] public string Url { get; set; } [DataMember] public string Title { get; set; } }
    [DataContract] public class WebSiteConfiguration : WebSite
    {
        [DataMember] public Guid SiteId { get; set; }
        /// <summary>Guid.Empty for a root web.</summary>
        [DataMember] public Guid ParentWebId { get; set; }
    }
    [DataContract] public class List { [DataMember] public Guid Id { get; set; } [DataMember] public string Title { get; set; } }
    [DataContract] public enum ListTemplateType { [EnumMember] InvalidType = -1, [EnumMember] NoListTemplate = 0, [EnumMember] GenericList = 100, [EnumMember] DocumentLibrary = 101 }
    [DataContract] public class ListKey { [DataMember] public WebSiteKey WebSiteKey { get; set; } [DataMember] public Guid Id { get; set; } }
    [DataContract] public class FolderKey { [DataMember] public ListKey ListKey { get; set; } [DataMember] public string Url { get; set; } }
    [DataContract] public class ListItemCollection { [DataMember] public string LastPageInfo { get; set; } }
    [DataContract] public class BlockedSolution { [DataMember] public string Name { get; set; } }
    [DataContract] public class SharePointRole { [DataMember] public int Id { get; set; } [DataMember] public string Name { get; set; } }
    [DataContract] public class SiteCollectionConfiguration
    {
        [DataMember] public SiteKey SiteKey { get; set; }
        [DataMember] public Ellavan.SharePoint.Audit.Services.Interfaces.SecurityOperations SecurityOperations { get; set; }
        [DataMember] public bool AuditView { get; set; }
        [DataMember] public int? AuditLogTrimmingRetention { get; set; }
    }
    [DataContract] public class SiteData { [DataMember] public Guid Id { get; set; } [DataMember] public string Url { get; set; } }
    [DataContract] public class WebAppData { [DataMember] public Guid Id { get; set; } }
    [DataContract] public class FarmData { [DataMember] public Guid Id { get; set; } }
    [DataContract] public class ServerData { [DataMember] public string Name { get; set; } }

}
