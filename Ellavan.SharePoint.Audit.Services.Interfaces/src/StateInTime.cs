// Written from its callers (147 SitCollector and the snapshot adapters and converters): the
// state-in-time contract of the SharePoint-side service, the objects it hands out and their enums.
// The enums keep the numbers that 147's snapshot enums are cast from (Snapshot.Entity.Enums), so a
// value means the same on both sides.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>SharePoint URL zones (SPUrlZone); cast to the snapshot's Zone.</summary>
    public enum UrlZone
    {
        Default = 0,
        Intranet = 1,
        Internet = 2,
        Custom = 3,
        Extranet = 4
    }

    /// <summary>Anonymous restriction of a zone policy; cast to the snapshot's AnonymousPolicy.</summary>
    public enum AnonymousPolicy
    {
        None = 0,
        DenyWrite = 1,
        DenyAll = 2
    }

    /// <summary>Cast to the snapshot's AnonymousAllowedState.</summary>
    public enum AnonymousAllowedState
    {
        Disabled = 0,
        Enabled = 1,
        NotSupported = 2
    }

    /// <summary>SharePoint base permission bits (SPBasePermissions); cast to the snapshot's Permission.</summary>
    [Flags]
    public enum RolePermissions : ulong
    {
        EmptyMask = 0x0000000000000000,
        ViewListItems = 0x0000000000000001,
        AddListItems = 0x0000000000000002,
        EditListItems = 0x0000000000000004,
        DeleteListItems = 0x0000000000000008,
        ApproveItems = 0x0000000000000010,
        OpenItems = 0x0000000000000020,
        ViewVersions = 0x0000000000000040,
        DeleteVersions = 0x0000000000000080,
        CancelCheckout = 0x0000000000000100,
        ManagePersonalViews = 0x0000000000000200,
        ManageLists = 0x0000000000000800,
        ViewFormPages = 0x0000000000001000,
        Open = 0x0000000000010000,
        ViewPages = 0x0000000000020000,
        AddAndCustomizePages = 0x0000000000040000,
        ApplyThemeAndBorder = 0x0000000000080000,
        ApplyStyleSheets = 0x0000000000100000,
        ViewUsageData = 0x0000000000200000,
        CreateSSCSite = 0x0000000000400000,
        ManageSubwebs = 0x0000000000800000,
        CreateGroups = 0x0000000001000000,
        ManagePermissions = 0x0000000002000000,
        BrowseDirectories = 0x0000000004000000,
        BrowseUserInfo = 0x0000000008000000,
        AddDelPrivateWebParts = 0x0000000010000000,
        UpdatePersonalWebParts = 0x0000000020000000,
        ManageWeb = 0x0000000040000000,
        UseClientIntegration = 0x0000001000000000,
        UseRemoteAPIs = 0x0000002000000000,
        ManageAlerts = 0x0000004000000000,
        CreateAlerts = 0x0000008000000000,
        EditMyUserInfo = 0x0000010000000000,
        EnumeratePermissions = 0x4000000000000000,
        FullMask = 0x7FFFFFFFFFFFFFFF
    }

    /// <summary>The kind of a SharePoint object; the content kinds (3 on) are cast to the snapshot's ObjectType.</summary>
    public enum SharePointObjectType
    {
        Farm = 0,
        WebApplication = 1,
        SiteCollection = 2,
        Site = 3,
        SPWeb = Site,
        /// <summary>171's name for a web.</summary>
        Web = Site,
        SPList = 4,
        SPListItem = 5,
        SPFile = 6,
        SPFolder = 7
    }

    /// <summary>One address of a web application and the zone it serves.</summary>
    [DataContract]
    public class AlternateUrl
    {
        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public UrlZone Zone { get; set; }
    }

    /// <summary>A web application policy (permission level) with its deny and grant masks.</summary>
    [DataContract]
    public class PermissionPolicyData
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public RolePermissions DenyPermissions { get; set; }

        [DataMember]
        public RolePermissions GrantPermissions { get; set; }

        [DataMember]
        public bool IsSiteAdmin { get; set; }

        [DataMember]
        public bool IsSiteAuditor { get; set; }
    }

    /// <summary>A user policy of one zone: the account and the permission policies (by id) it is bound to.</summary>
    [DataContract]
    public class UserPolicy
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public bool IsSystemUser { get; set; }

        [DataMember]
        public ICollection<Guid> PermissionPolicies { get; set; } = new Collection<Guid>();
    }

    /// <summary>The anonymous access and the user policies of one zone of a web application.</summary>
    [DataContract]
    public class ZonePolicy
    {
        [DataMember]
        public AnonymousPolicy AnonymousPolicy { get; set; }

        [DataMember]
        public AnonymousAllowedState IsAnonymousAllowed { get; set; }

        [DataMember]
        public ICollection<UserPolicy> UserPolicies { get; set; } = new Collection<UserPolicy>();
    }
}

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common
{
    /// <summary>
    /// Cast to the snapshot's PrincipalType (Unknown, AdUser, AdGroup, SpGroup, External, SpUser):
    /// the first six keep its numbers. Collection is a principal not known to be a user or a group.
    /// Certificate and DomainLocalGroup come from the SharePoint side only.
    /// </summary>
    public enum PrincipalType
    {
        Unknown = 0,
        User = 1,
        Group = 2,
        SharePointGroup = 3,
        External = 4,
        Collection = External,
        SharePointUser = 5,
        Certificate = 6,
        DomainLocalGroup = 7
    }

    /// <summary>Site collection lock (SPSite lock states); cast to the snapshot's LockStatus.</summary>
    public enum LockStatus
    {
        Unknown = -1,
        None = 0,
        NoAdditions = 1,
        ReadOnly = 2,
        NoAccess = 3
    }

    /// <summary>A permission level (role definition) of a web site.</summary>
    [DataContract]
    public class Level
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public RolePermissions Mask { get; set; }
    }
}

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals
{
    [DataContract]
    [KnownType(typeof(SharePointUser))]
    [KnownType(typeof(SharePointGroup))]
    public class Principal
    {
        /// <summary>Set by the collector to the id it gives the principal in the snapshot.</summary>
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public byte[] Sid { get; set; }

        [DataMember]
        public PrincipalType Type { get; set; }

        public virtual PrincipalType GetPrincipalType() => Type;
    }

    [DataContract]
    public class SharePointUser : Principal
    {
        [DataMember]
        public bool IsSystem { get; set; }

        public override PrincipalType GetPrincipalType() => PrincipalType.SharePointUser;
    }

    [DataContract]
    public class SharePointGroup : Principal
    {
        [DataMember]
        public ICollection<Principal> Members { get; set; } = new Collection<Principal>();

        public override PrincipalType GetPrincipalType() => PrincipalType.SharePointGroup;
    }
}

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects
{
    /// <summary>A site collection: its id and url.</summary>
    [DataContract]
    public class SiteKey
    {
        public SiteKey()
        {
        }

        /// <summary>A site collection of a web application (171's audit-item tree).</summary>
        public SiteKey(Guid id, Guid webApplicationId)
        {
            Id = id;
            WebApplicationId = webApplicationId;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public Guid WebApplicationId { get; set; }

        /// <summary>Keys of the same site collection are equal (171 keeps them in sets and dictionaries).</summary>
        public override bool Equals(object obj)
        {
            return obj is SiteKey other && other.Id == Id && other.WebApplicationId == WebApplicationId;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }

    /// <summary>A web site within a site collection.</summary>
    [DataContract]
    public class WebSiteKey
    {
        [DataMember]
        public SiteKey SiteKey { get; set; }

        [DataMember]
        public Guid Id { get; set; }

        /// <summary>Keys of the same web are equal (171 matches the set-audit results to its webs by them).</summary>
        public override bool Equals(object obj)
        {
            return obj is WebSiteKey other && other.Id == Id && Equals(other.SiteKey, SiteKey);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }

    /// <summary>The id of a content object, its parent's (Guid.Empty for none) and the web site it is in.</summary>
    [DataContract]
    public class ObjectKey
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid ParentId { get; set; }

        [DataMember]
        public WebSiteKey WebSiteKey { get; set; }
    }

    /// <summary>A principal (by its id) granted a permission level on an object.</summary>
    [DataContract]
    public class RoleAssignment
    {
        /// <summary>Rewritten by the collector to the principal's snapshot id.</summary>
        [DataMember]
        public int PrincipalId { get; set; }

        /// <summary>The permission level (role definition) granted, by its id.</summary>
        [DataMember]
        public int LevelId { get; set; }
    }

    [DataContract]
    public class STFarm
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Principal FarmAccount { get; set; }

        [DataMember]
        public bool GuestSharingEnabled { get; set; }

        [DataMember]
        public bool GuestSharingUIEnabled { get; set; }
    }

    [DataContract]
    public class STWebApplication
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public bool IsCentralAdministration { get; set; }

        [DataMember]
        public RolePermissions Permissions { get; set; }

        [DataMember]
        public Principal ManagedAccount { get; set; }

        [DataMember]
        public ICollection<AlternateUrl> AlternateUrls { get; set; } = new Collection<AlternateUrl>();

        [DataMember]
        public ICollection<AlternateUrl> PublicUrls { get; set; } = new Collection<AlternateUrl>();

        [DataMember]
        public ICollection<UrlZone> ActiveZones { get; set; } = new Collection<UrlZone>();

        [DataMember]
        public ICollection<PermissionPolicyData> PermissionPolicies { get; set; } = new Collection<PermissionPolicyData>();

        [DataMember]
        public IDictionary<UrlZone, ZonePolicy> ZonePolicies { get; set; } = new Dictionary<UrlZone, ZonePolicy>();
    }

    [DataContract]
    public class STSiteCollection
    {
        [DataMember]
        public SiteKey Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public LockStatus LockStatus { get; set; }

        /// <summary>The primary administrator first, then the secondary one.</summary>
        [DataMember]
        public ICollection<Principal> Administrators { get; set; } = new Collection<Principal>();

        /// <summary>The root web site (none when it could not be read).</summary>
        [DataMember]
        public WebSiteKey RootSite { get; set; }

        [DataMember]
        public bool RestrictLimitedAccessPermissions { get; set; }

        [DataMember]
        public bool ShareByLinkEnabled { get; set; }
    }

    /// <summary>Any object of a site that carries permissions.</summary>
    [DataContract]
    [KnownType(typeof(STWebSite))]
    [KnownType(typeof(STList))]
    public class SiteContentObject
    {
        [DataMember]
        public ObjectKey Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public SharePointObjectType ObjectType { get; set; }

        [DataMember]
        public bool HasUniqueRoleAssignments { get; set; }

        [DataMember]
        public ICollection<RoleAssignment> RoleAssignments { get; set; } = new Collection<RoleAssignment>();

        public virtual SharePointObjectType GetObjectType() => ObjectType;
    }

    [DataContract]
    public class STWebSite : SiteContentObject
    {
        [DataMember]
        public AnonymousAllowedState AnonymousState { get; set; }

        [DataMember]
        public RolePermissions AnonymousMask { get; set; }

        [DataMember]
        public ICollection<SharePointGroup> SharePointGroups { get; set; } = new Collection<SharePointGroup>();

        [DataMember]
        public ICollection<Principal> Principals { get; set; } = new Collection<Principal>();

        [DataMember]
        public ICollection<Level> Levels { get; set; } = new Collection<Level>();

        public override SharePointObjectType GetObjectType() => SharePointObjectType.SPWeb;
    }

    [DataContract]
    public class STList : SiteContentObject
    {
        [DataMember]
        public RolePermissions AnonymousMask { get; set; }

        public override SharePointObjectType GetObjectType() => SharePointObjectType.SPList;
    }
}

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Configuration
{
    /// <summary>What the SharePoint side enumerates: the whole farm or the included items, less the excluded and omitted ones.</summary>
    [DataContract]
    public class SitConfiguration
    {
        [DataMember]
        public bool AllFarm { get; set; }

        [DataMember]
        public bool CollectListItems { get; set; }

        [DataMember]
        public bool CollectSharingByLink { get; set; }

        [DataMember]
        public uint RowLimit { get; set; }

        [DataMember]
        public HashSet<string> IncludeWebApplications { get; set; }

        [DataMember]
        public HashSet<string> ExcludeWebApplications { get; set; }

        [DataMember]
        public HashSet<string> IncludeSiteCollections { get; set; }

        [DataMember]
        public HashSet<string> ExcludeSiteCollections { get; set; }

        [DataMember]
        public Collection<string> OmitUrls { get; set; }
    }
}

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime
{
    /// <summary>
    /// The SharePoint-side state-in-time service: takes the collect filters, then hands out the farm
    /// level by level.
    /// </summary>
    [ServiceContract]
    public interface IStateInTimeService
    {
        [OperationContract]
        void UpdateConfiguration(Configuration.SitConfiguration configuration);

        [OperationContract]
        STFarm GetFarm();

        [OperationContract]
        IEnumerable<STWebApplication> GetWebApplications();

        [OperationContract]
        IEnumerable<STSiteCollection> GetSiteCollections(Guid webApplicationId);

        [OperationContract]
        IEnumerable<STWebSite> GetWebSites(SiteKey siteCollection);

        [OperationContract]
        IEnumerable<SiteContentObject> GetSiteContent(WebSiteKey webSite);
    }
}
